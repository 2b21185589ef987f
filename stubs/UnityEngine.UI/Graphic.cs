// Stand-in for UnityEngine.UI (Unity UI): Graphic (color, CrossFadeAlpha), MaskableGraphic, Text, Image.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        // Alpha fades in progress (CrossFadeAlpha with a duration), advanced once a frame.
        class Fade
        {
            public float from;
            public float to;
            public float duration;
            public float elapsed;
            public bool ignoreTimeScale;
        }

        static readonly Dictionary<Graphic, Fade> s_Fades = new Dictionary<Graphic, Fade>();

        [SerializeField] protected Color m_Color = Color.white;

        static Graphic()
        {
            Engine.AfterUpdate += AdvanceFades;
            Engine.OnReset += () => s_Fades.Clear();
        }

        public virtual Color color
        {
            get { return m_Color; }
            // Only stores the colour; Unity's setter also marks the graphic's vertices dirty so it
            // is redrawn.
            set { m_Color = value; }
        }

        // As Unity's CrossFadeAlpha, but the alpha lands on color.a: at once when the duration is 0 or the object
        // is inactive, otherwise over the duration, advanced by the frame loop.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            s_Fades.Remove(this);
            if (duration <= 0f || !gameObject.activeInHierarchy)
            {
                SetAlpha(alpha);
                return;
            }
            s_Fades[this] = new Fade { from = m_Color.a, to = alpha, duration = duration, ignoreTimeScale = ignoreTimeScale };
        }

        void SetAlpha(float alpha)
        {
            Color c = m_Color;
            c.a = alpha;
            color = c;
        }

        static void AdvanceFades(float dt)
        {
            if (s_Fades.Count == 0)
            {
                return;
            }
            foreach (KeyValuePair<Graphic, Fade> pair in new List<KeyValuePair<Graphic, Fade>>(s_Fades))
            {
                Graphic graphic = pair.Key;
                Fade fade = pair.Value;
                if (graphic == null || !graphic.gameObject.activeInHierarchy)
                {
                    // Unity's tween is a coroutine on the graphic: it stops when the object goes inactive.
                    s_Fades.Remove(graphic);
                    continue;
                }
                fade.elapsed += fade.ignoreTimeScale ? Time.unscaledDeltaTime : dt;
                float t = fade.elapsed >= fade.duration ? 1f : fade.elapsed / fade.duration;
                graphic.SetAlpha(fade.from + (fade.to - fade.from) * t);
                if (t >= 1f)
                {
                    s_Fades.Remove(graphic);
                }
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] int m_FontSize = 14;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public override string ToString()
        {
            // Adds ": " and the text to the name, whereas Unity's Object.ToString gives only the
            // name and the type in brackets.
            return name + " (UnityEngine.UI.Text): " + m_Text;
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Type type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = value < 0f ? 0f : (value > 1f ? 1f : value); }
        }
    }
}
