/// <summary>
/// A panel or dialog that fades in or out over pTimer seconds after pDelay seconds.
/// </summary>
public interface Fadeable
{
    void Fade(bool pFadeIn, float pTimer, float pDelay);
}
