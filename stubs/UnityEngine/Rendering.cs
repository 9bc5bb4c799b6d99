// Stand-in for Unity's rendering classes the game's scripts use: Texture, Texture2D, Sprite, Material, Renderer,
// SpriteRenderer, ParticleSystem (with its main and emission modules), ParticleSystemRenderer and TrailRenderer.
// There is no screen: they keep their values, work out their bounds, and say what they draw through Drawn().
using System.Globalization;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int mWidth;
        internal int mHeight;

        public int width => mWidth;
        public int height => mHeight;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { mWidth = width; mHeight = height; }

        // Placeholder art is blank white.
        public Color GetPixel(int x, int y) => Color.white;
    }

    public class Sprite : Object
    {
        Texture2D mTexture;
        Rect mRect;
        Vector2 mPivot;
        float mPixelsPerUnit;

        Sprite() { }

        public Texture2D texture => mTexture;
        public Rect rect => mRect;
        // In pixels from the rect's bottom left corner.
        public Vector2 pivot => mPivot;
        public float pixelsPerUnit => mPixelsPerUnit;

        // Local bounds in world units around the pivot.
        public Bounds bounds
        {
            get
            {
                Vector3 lSize = new Vector3(mRect.width / mPixelsPerUnit, mRect.height / mPixelsPerUnit, 0f);
                Vector3 lCenter = new Vector3((mRect.width / 2f - mPivot.x) / mPixelsPerUnit, (mRect.height / 2f - mPivot.y) / mPixelsPerUnit, 0f);
                return new Bounds(lCenter, lSize);
            }
        }

        // pivot is relative to the rect (0..1).
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite lSprite = new Sprite();
            lSprite.mTexture = texture;
            lSprite.mRect = rect;
            lSprite.mPivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            lSprite.mPixelsPerUnit = pixelsPerUnit;
            return lSprite;
        }
    }

    public class Material : Object
    {
        // A copy of source (a blank material when source is null).
        public Material(Material source)
        {
            if (!ReferenceEquals(source, null)) { name = source.name; }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public int sortingOrder;

        // World bounds; with nothing drawn, a point at the position.
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class SpriteRenderer : Renderer
    {
        Sprite mSprite;
        Vector2 mSize;
        bool mSizeSet;
        public Color color = Color.white;

        public Sprite sprite { get => mSprite; set => mSprite = value; }

        // Only sliced and tiled sprites use a size of their own; callers set it for those.
        public Vector2 size
        {
            get => mSizeSet || mSprite == null ? mSize : (Vector2)mSprite.bounds.size;
            set { mSize = value; mSizeSet = true; }
        }

        public override Bounds bounds
        {
            get
            {
                if (mSprite == null) { return base.bounds; }
                Bounds lLocal = mSprite.bounds;
                if (mSizeSet) { lLocal.size = new Vector3(mSize.x, mSize.y, 0f); }
                Transform lTransform = transform;
                Vector3 lScale = lTransform.lossyScale;
                Quaternion lRotation = lTransform.rotation;
                Vector3 lPosition = lTransform.position;
                Vector3 lMin = Vector3.Scale(lLocal.min, lScale), lMax = Vector3.Scale(lLocal.max, lScale);
                Bounds lWorld = new Bounds(lPosition + lRotation * lMin, Vector3.zero);
                lWorld.Encapsulate(lPosition + lRotation * new Vector3(lMax.x, lMin.y, 0f));
                lWorld.Encapsulate(lPosition + lRotation * new Vector3(lMin.x, lMax.y, 0f));
                lWorld.Encapsulate(lPosition + lRotation * new Vector3(lMax.x, lMax.y, 0f));
                // Flat: no depth.
                lWorld.extents = new Vector3(lWorld.extents.x, lWorld.extents.y, 0f);
                return lWorld;
            }
        }

        internal override string Drawn()
        {
            if (!enabled || mSprite == null) { return null; }
            string lText = "sprite " + mSprite.name;
            if (color.a < 1f) { lText += string.Format(CultureInfo.InvariantCulture, " alpha {0:F2}", color.a); }
            return lText;
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public class ParticleSystem : Component
    {
        internal bool mPlaying;
        // Particles emitted by Emit and not yet cleared by a stop.
        internal int mParticleCount;
        internal MinMaxGradient mStartColor = new MinMaxGradient(Color.white);
        internal MinMaxCurve mStartLifetime = new MinMaxCurve(5f);
        internal MinMaxCurve mRateOverTime = new MinMaxCurve(10f);

        public bool isPlaying => mPlaying;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        // Plays this system and, as Unity, the ones below it.
        public void Play()
        {
            foreach (ParticleSystem lSystem in GetComponentsInChildren<ParticleSystem>(true)) { lSystem.mPlaying = true; }
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            ParticleSystem[] lSystems = withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
            foreach (ParticleSystem lSystem in lSystems)
            {
                lSystem.mPlaying = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) { lSystem.mParticleCount = 0; }
            }
        }

        public void Emit(int count) { mParticleCount += count; }

        internal override string Drawn() => mPlaying ? "particles playing" : null;

        // As Unity, the modules are views that write through to their system.
        public struct MainModule
        {
            readonly ParticleSystem mSystem;
            internal MainModule(ParticleSystem pSystem) { mSystem = pSystem; }

            public MinMaxGradient startColor { get => mSystem.mStartColor; set => mSystem.mStartColor = value; }
            public MinMaxCurve startLifetime => mSystem.mStartLifetime;
        }

        public struct EmissionModule
        {
            readonly ParticleSystem mSystem;
            internal EmissionModule(ParticleSystem pSystem) { mSystem = pSystem; }

            public MinMaxCurve rateOverTime { get => mSystem.mRateOverTime; set => mSystem.mRateOverTime = value; }
        }

        public struct MinMaxCurve
        {
            float mConstant;
            public MinMaxCurve(float constant) { mConstant = constant; }

            public float constant { get => mConstant; set => mConstant = value; }
            public float constantMax { get => mConstant; set => mConstant = value; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            Color mColor;
            public MinMaxGradient(Color color) { mColor = color; }

            public Color color { get => mColor; set => mColor = value; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        // Drops the trail laid so far; without a screen no trail points are kept, so there is nothing to drop.
        public void Clear() { }
    }
}
