/*
 * Static helpers for Unity UI: null-guarded extension setters for text, sprites, alpha, fill,
 * color, button listeners and interactability, plus builders for rich-text tags and short duration
 * strings. Sprite lookups by path share one static cache and one atlas array. The static
 * constructor loads every SpriteAtlas under the Resources "Atlases" folder once. SetSprite then
 * searches those atlases by the path's last segment, falls back to Resources.Load with the full
 * path, and caches any hit. ClearSpriteLookup empties only the cache, so the atlases stay loaded.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;

namespace DraroZo.Avatar.Utils
{
    public static class UIUtils
    {
        /// <summary>
        /// Keyed by the full path string passed to SetSprite. Only found sprites are stored, so a
        /// path that resolves to nothing is searched again on every call.
        /// </summary>
        private static readonly Dictionary<string, Sprite> _spriteLookup;
        private static readonly SpriteAtlas[] _spriteAtlases;
        private static readonly int _spriteAtlasCount;



        static UIUtils()
        {
            _spriteLookup = new Dictionary<string, Sprite>();
            // Runs once, on first use of any UIUtils member, so atlases added to Resources later
            // are not seen.
            _spriteAtlases = Resources.LoadAll<SpriteAtlas>("Atlases");
            _spriteAtlasCount = _spriteAtlases.Length;
            Debug.LogFormat("UIUtils -- Loaded {0} Sprite Atlases from resources", _spriteAtlasCount);
        }



        public static void ClearSpriteLookup()
        {
            if (_spriteLookup == null)
                return;

            _spriteLookup.Clear();
        }



        public static string GetPlayerNameErrorMessage(PlayerNameChangeResultIdentifier result)
        {
            switch (result)
            {
                case PlayerNameChangeResultIdentifier.TOO_LONG:
                    // The limits 10 and 2 appear only in the message text; this method performs no
                    // length check.
                    return string.Format("Player name must be less than {0} characters long", 10);

                case PlayerNameChangeResultIdentifier.TOO_SHORT:
                    return string.Format("Player name must be longer than {0} characters long", 2);

                case PlayerNameChangeResultIdentifier.INVALID_CHARACTERS:
                    return "Player name cannot contain any special characters";

                // Any other identifier yields an empty string, never null.
                default:
                    return string.Empty;
            }
        }

        public static string GetHexColor(Color c)
        {
            // The channel is clamped, scaled and then truncated by the cast, so 0.5 becomes 127.5
            // and then 127 (7F), while 1.0 becomes 255 (FF).
            var r = (byte)(Mathf.Clamp01(c.r) * 255);
            var g = (byte)(Mathf.Clamp01(c.g) * 255);
            var b = (byte)(Mathf.Clamp01(c.b) * 255);
            var a = (byte)(Mathf.Clamp01(c.a) * 255);
            // Produces only the opening tag, in RRGGBBAA order; opaque red gives
            // <color=#FF0000FF>, and the caller must close it.
            return string.Format("<color=#{0:X2}{1:X2}{2:X2}{3:X2}>", r, g, b, a);
        }

        public static string GetColoredText(this string text, Color c)
        {
            return string.Format("{0}{1}</color>", GetHexColor(c), text);
        }

        public static string GetResizedText(string text, float size, bool usePercentage)
        {
            // A size of 50 gives <size=50%> with usePercentage and <size=50> without it.
            string sizeType = usePercentage ? size + "%" : size.ToString();
            return string.Format("<size={0}>{1}</size>", sizeType, text);
        }



        public static void SetText(this Text label, string text)
        {
            // Assigns only when the value differs, so an unchanged string never hits the setter. A
            // null text leaves the label as it is rather than clearing it.
            if (label != null && text != null && label.text != text)
                label.text = text;
        }

        public static void SetText(this TMP_Text label, string text)
        {
            if (label != null && text != null && label.text != text)
                label.text = text;
        }

        public static void SetText(this TMP_InputField inputField, string text)
        {
            if (inputField != null && text != null && inputField.text != text)
                inputField.text = text;
        }

        public static void SetSprite(this Image image, Sprite sprite)
        {
            // A null sprite keeps whatever sprite the image already shows.
            if (image != null && sprite != null)
                image.sprite = sprite;
        }

        public static void SetSprite(this Image image, string spritePath)
        {
            // A null or empty path leaves the image unchanged and touches no cache.
            if (string.IsNullOrEmpty(spritePath))
                return;

            Sprite sprite = null;

            if (!_spriteLookup.TryGetValue(spritePath, out sprite))
            {
                // First Pass - Attempt to Get Sprite from one of the Atlases
                string[] pathComponents = spritePath.Split('/');

                if (pathComponents != null && pathComponents.Length > 0)
                {
                    // Only the last segment is used against the atlases, so "Icons/Shop/coin"
                    // looks up "coin". A path without '/' is used whole.
                    string spriteName = pathComponents[pathComponents.Length - 1];
                    // Atlases are tried in load order and the first match wins. A name present in
                    // two atlases therefore always resolves to the earlier one.
                    for (int i = 0; i < _spriteAtlasCount; i++)
                    {
                        sprite = _spriteAtlases[i].GetSprite(spriteName);
                        if (sprite != null)
                            break;
                    }
                }
                
                // Second Pass - Attempt to Load directly from Resources
                if (sprite == null)
                {
                    // The fallback needs the full path relative to a Resources folder, without a
                    // file extension.
                    sprite = Resources.Load<Sprite>(spritePath);
                }

                // Cache Sprite if Found
                if (sprite != null)
                {
                    _spriteLookup[spritePath] = sprite;
                }
            }

            // If both passes fail, sprite is null here and the image keeps its previous sprite.
            SetSprite(image, sprite);
        }

        public static void SetAlpha(this MaskableGraphic graphic, float alpha)
        {
            if (graphic != null)
            {
                var color = graphic.color;
                color.a = alpha;
                graphic.color = color;
            }
        }

        public static void SetAlpha(this CanvasGroup group, float alpha)
        {
            // Unity's bool conversion on objects is false both for null and for destroyed
            // components.
            if (group)       // UnityUI Object
                group.alpha = alpha;
        }

        /// <summary>
        /// For a TextMeshProUGUI argument, overload resolution picks this more specific overload
        /// over the MaskableGraphic one; both change only the alpha.
        /// </summary>
        public static void SetAlpha(this TextMeshProUGUI text, float alpha)
        {
            if (text != null)
            {
                var color = text.color;
                color.a = alpha;
                text.color = color;
            }
        }

        public static void SetFill(this Slider fillBar, float value)
        {
            if (fillBar != null)
                fillBar.value = value;
        }

        public static void SetFill(this Image fillBar, float value)
        {
            // Unity clamps fillAmount to 0..1, and the value only shows when the Image type is
            // Filled.
            if (fillBar != null)
                fillBar.fillAmount = value;
        }

        public static void SetColor(this MaskableGraphic graphic, Color color)
        {
            if (graphic != null)
                graphic.color = color;
        }

        public static void SetColor(this TextMeshProUGUI text, Color color)
        {
            if (text != null)
                text.color = color;
        }

        public static void SetTextAndIcon(this IconWithText iconWithText, string iconPath, string text)
        {
            if (iconWithText != null)
                iconWithText.SetData(iconPath, text);
        }

        public static void AddAction(this Button button, Action action)
        {
            if (button != null && action != null)
                button.onClick.AddListener(action.Invoke);
        }

        public static void RemoveAction(this Button button, Action action)
        {
            if (button && action != null)
                button.onClick.RemoveListener(action.Invoke);
        }

        public static void RemoveAllActions(this Button button)
        {
            // Only listeners added at runtime are removed; persistent listeners set in the
            // Inspector stay.
            if (button != null)
                button.onClick.RemoveAllListeners();
        }

        public static void SetInteractable(this Selectable control, bool interact)
        {
            if (control != null)
                control.interactable = interact;
        }

        // For a TimeSpan with less than a minute
        //  <seconds>sec                   (32sec)
        // 
        // For a TimeSpan between a minute and an hour
        //  <minutes>min <seconds>sec      (4min 32sec) (if showOnlyNonZeroDigits is true, it will become 4min if the
        //                                    seconds value is zero)
        // 
        // For a TimeSpan between an hour and a day
        //  <hours>h <minutes>min          (1h 4min) (if showOnlyNonZeroDigits is true, it will become 1h if the minutes 
        //                                    value is zero)
        // 
        // For a TimeSpan of a day or more
        //  <days>d <hours>h               (1d 6h) (if showOnlyNonZeroDigits is true, it will become 1d if the hours value is zero)
        public static string GetTimeStringFromTimeSpan(this TimeSpan timeSpan, bool showOnlyNonZeroDigits = false)
        {
            int firstValue = 0;
            int secondValue = 0;
            string format = string.Empty;

            // The largest non-zero unit decides the pair, and smaller units are always dropped.
            // For example, 1 day, 0 hours and 30 minutes gives "1d 0h", or just "1d" when
            // showOnlyNonZeroDigits is set.
            if (timeSpan.Days > 0)
            {
                firstValue = timeSpan.Days;
                secondValue = timeSpan.Hours;
                format = (showOnlyNonZeroDigits && secondValue == 0) ? "{0}d" : "{0}d {1}h";
            }
            else if (timeSpan.Hours > 0)
            {
                firstValue = timeSpan.Hours;
                secondValue = timeSpan.Minutes;
                format = (showOnlyNonZeroDigits && secondValue == 0) ? "{0}h" : "{0}h {1}min";
            }
            else if (timeSpan.Minutes > 0)
            {
                firstValue = timeSpan.Minutes;
                secondValue = timeSpan.Seconds;
                format = (showOnlyNonZeroDigits && secondValue == 0) ? "{0}min" : "{0}min {1}sec";
            }
            else
            {
                // Zero and negative spans land here. TimeSpan.Zero gives "0sec", and -90 seconds
                // (Minutes -1, Seconds -30) gives "-30sec". secondValue stays 0.
                firstValue = timeSpan.Seconds;
                format = "{0}sec";
            }

            // For the one-placeholder formats, string.Format ignores the unused second argument.
            return string.Format(format, firstValue, secondValue);
        }
    }
}
