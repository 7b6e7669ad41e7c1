// Replacement for CooldownUILib: CooldownUI, the small icon, timer and text shown above a player (a data holder here).
using UnityEngine;

namespace CooldownUILib
{
    public class CooldownUI : MonoBehaviour
    {
        public enum State
        {
            Hidden,
            Cooldown,
            Active,
            Text
        }

        public State state = State.Hidden;
        public string icon = "";
        public Color iconColor = Color.white;
        public Color cooldownColor = Color.gray;
        public Color activeColor = Color.green;
        public Color textColor = Color.white;
        public string text = "";
        // Cooldown: the part still to wait, 1 at the start and 0 when ready. Active: the seconds left.
        public float fill;
        public float remaining;

        public bool Visible
        {
            get { return state != State.Hidden; }
        }

        // A new CooldownUI on its own child object of parent, scaled by scale.
        public static CooldownUI Create(Transform parent, float scale)
        {
            GameObject go = new GameObject("CooldownUI");
            go.transform.SetParent(parent, false);
            go.transform.localScale = Vector3.one * scale;
            return go.AddComponent<CooldownUI>();
        }

        public void SetIcon(string icon, Color color)
        {
            this.icon = icon ?? "";
            iconColor = color;
        }

        public void SetColors(Color cooldownColor, Color activeColor, Color textColor)
        {
            this.cooldownColor = cooldownColor;
            this.activeColor = activeColor;
            this.textColor = textColor;
        }

        public void ShowCooldown(float remaining, float total)
        {
            state = State.Cooldown;
            this.remaining = Mathf.Max(0f, remaining);
            fill = total > 0f ? Mathf.Clamp01(remaining / total) : 0f;
            text = Mathf.CeilToInt(this.remaining).ToString();
        }

        public void ShowActive(float remaining)
        {
            state = State.Active;
            this.remaining = Mathf.Max(0f, remaining);
            fill = 1f;
            text = Mathf.CeilToInt(this.remaining).ToString();
        }

        public void ShowText(string text, Color color)
        {
            state = State.Text;
            this.text = text ?? "";
            textColor = color;
        }

        public void Hide()
        {
            state = State.Hidden;
        }
    }
}
