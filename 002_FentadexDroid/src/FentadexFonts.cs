/*
 * Loads the Lato and FontAwesome font files from the app's assets into shared static fields, then
 * applies them to the native Android text views behind Xamarin.Forms labels, entries and buttons.
 * Init must run first: until it does, every typeface field is null, and views styled before then
 * receive a null typeface. SetFontFamily hands a view pair to each handler in turn and stops at
 * the first whose two type checks both pass. Labels and buttons resolve their FontFamily string
 * through GetTypefaceForFamily, while entries always get Lato Light.
 */
using System;
using System.Collections.Generic;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Xamarin.Forms;
using TextView = Android.Widget.TextView;
using View = Android.Views.View;


namespace Fentadex.Droid
{
    static class FentadexFonts
    {
        public static Typeface FontAwesome;
        public static Typeface LatoBlack;
        public static Typeface LatoBlackItalic;
        public static Typeface LatoBold;
        public static Typeface LatoBoldItalic;
        public static Typeface LatoHairline;
        public static Typeface LatoHairlineItalic;
        public static Typeface LatoItalic;
        public static Typeface LatoLight;
        public static Typeface LatoLightItalic;
        public static Typeface LatoRegular;
        static Dictionary<string, int> fontImageIds;

        /// <summary>
        /// Each typeface is read by file name from the asset root. Calling this again replaces
        /// every field with freshly loaded instances.
        /// </summary>
        public static void Init(AssetManager assets)
        {
            if (assets == null)
            {
                throw new ArgumentNullException(nameof(assets));
            }

            FontAwesome = Typeface.CreateFromAsset(assets, "FontAwesome.ttf");
            LatoBlack = Typeface.CreateFromAsset(assets, "Lato-Black.ttf");
            LatoBlackItalic = Typeface.CreateFromAsset(assets, "Lato-BlackItalic.ttf");
            LatoBold = Typeface.CreateFromAsset(assets, "Lato-Bold.ttf");
            LatoBoldItalic = Typeface.CreateFromAsset(assets, "Lato-BoldItalic.ttf");
            LatoHairline = Typeface.CreateFromAsset(assets, "Lato-Hairline.ttf");
            LatoHairlineItalic = Typeface.CreateFromAsset(assets, "Lato-HairlineItalic.ttf");
            LatoItalic = Typeface.CreateFromAsset(assets, "Lato-Italic.ttf");
            LatoLight = Typeface.CreateFromAsset(assets, "Lato-Light.ttf");
            LatoLightItalic = Typeface.CreateFromAsset(assets, "Lato-LightItalic.ttf");
            LatoRegular = Typeface.CreateFromAsset(assets, "Lato-Regular.ttf");
        }

        /// <summary>
        /// An element that is not a Label, Entry or Button, or whose native view has an unexpected
        /// type, is left unchanged.
        /// </summary>
        public static void SetFontFamily(VisualElement view, View nativeView)
        {
            if (HandleLabel(view, nativeView)) return;
            if (HandleEntry(view, nativeView)) return;
            if (HandleButton(view, nativeView)) return;
        }

        /// <summary>
        /// Both casts must succeed. A Label rendered by a view that is not a TextView returns
        /// false, so the next handler is tried.
        /// </summary>
        public static bool HandleLabel(VisualElement view, View nativeView)
        {
            var elem = view as Label;
            var textView = nativeView as TextView;

            if (elem != null && textView != null)
            {
                SetTypeface(elem.FontFamily, textView);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The entry's FontFamily is never read, so every matching entry gets LatoLight, whatever
        /// family the Forms element names.
        /// </summary>
        public static bool HandleEntry(VisualElement view, View nativeView)
        {
            var elem = view as Entry;
            var textView = nativeView as Android.Widget.EditText;

            if (elem != null && textView != null)
            {
                textView.SetTypeface(LatoLight, TypefaceStyle.Normal);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Android's Button derives from TextView, so it can share the SetTypeface helper with
        /// labels.
        /// </summary>
        public static bool HandleButton(VisualElement view, View nativeView)
        {
            var elem = view as Button;
            var textView = nativeView as Android.Widget.Button;

            if (elem != null && textView != null)
            {
                SetTypeface(elem.FontFamily, textView);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Null, empty or unknown names fall to the default,
        /// so "lato-bold" yields LatoRegular, and "Lato-Regular" itself reaches LatoRegular only
        /// through the default branch.
        /// </summary>
        public static Typeface GetTypefaceForFamily(string fontFamily) 
        {
            switch (fontFamily) 
            {
                case "FontAwesome":
                    return FontAwesome;
                case "Lato-Black":
                    return LatoBlack;
                case "Lato-BlackItalic":
                    return LatoBlackItalic;
                case "Lato-Bold":
                    return LatoBold;
                case "Lato-BoldItalic":
                    return LatoBoldItalic;
                case "Lato-Hairline":
                    return LatoHairline;
                case "Lato-HairlineItalic":
                    return LatoHairlineItalic;
                case "Lato-Italic":
                    return LatoItalic;
                case "Lato-Light":
                    return LatoLight;
                case "Lato-LightItalic":
                    return LatoLightItalic;
                default:
                    return LatoRegular;
            }
        }

        static void SetTypeface(string fontFamily, TextView textView)
        {
            var typeface = GetTypefaceForFamily(fontFamily);

            // Normal style means the weight and slant come from the chosen font file itself, with
            // no synthetic bold or italic added on top.
            textView.SetTypeface(typeface, TypefaceStyle.Normal);
        }
    }
}
