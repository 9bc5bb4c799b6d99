/// <summary>
/// Handler of one queued game event; GameEventManagerIc chains several per event type.
/// </summary>
public delegate void GameEventHandler(GameEventIc pEvent);
