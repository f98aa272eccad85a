/*
 * Extension helpers for FairyGUI components, covering several tasks. They include null-tolerant
 * setters for visibility and enabled state, full-screen centering, and conversion from world
 * positions to UI coordinates. They also include a string-to-Chinese-numeral converter with int
 * and float overloads, package resource lookup, simulated button clicks, a touch-target test and
 * page-wise list scrolling. The methods keep no state of their own; they read the global GRoot
 * instance, the main camera and the loaded UI packages.
 */
using JetBrains.Annotations;
using System;
using System.Globalization;
using System.Linq;
using FairyGUI;
using Utility;

namespace UISystem
{
    public static class FairyGUIExt
    {
        public static void SetVisible(this GComponent gComponent, bool value)
        {
            if (gComponent != null)
                gComponent.visible = value;
        }

        [UsedImplicitly]
        public static void SetEnabled(this GComponent gComponent, bool value)
        {
            if (gComponent != null)
                gComponent.enabled = value;
        }

        /// <summary>
        /// Only direct children change; the component's own visibility is left as it is.
        /// </summary>
        public static void SetChildrenVisible(this GComponent gComponent, bool value)
        {
            if (gComponent != null)
            {
                foreach (GObject child in gComponent.GetChildren())
                {
                    child.visible = value;
                }
            }
        }

        public static void CenteredAndFullScreen(this GComponent gComponent)
        {
            if (gComponent != null)
            {
                // MakeFullScreen sizes the component to the root once. The relations then keep it
                // centered and sized with GRoot, for instance when the window size changes.
                gComponent.MakeFullScreen();
                gComponent.AddRelation(GRoot.inst, RelationType.Center_Center);
                gComponent.AddRelation(GRoot.inst, RelationType.Middle_Middle);
                gComponent.AddRelation(GRoot.inst, RelationType.Size);
            }
        }

        public static UnityEngine.Vector2 WorldToUILocalPos(this UnityEngine.Vector3 worldPos)
        {
            var camera = UnityEngine.Camera.main;
            // Without a main camera the result is the zero vector.
            if (camera == null)
                return default;

            UnityEngine.Vector2 screenPos = camera.WorldToScreenPoint(worldPos);
            // Screen coordinates count y from the bottom while FairyGUI counts from the top, so on
            // a 1080-pixel-high screen y 100 becomes 980.
            screenPos.y = UnityEngine.Screen.height - screenPos.y;

            return GRoot.inst.GlobalToLocal(screenPos);
        }

        [PublicAPI]
        public static string NumberToChinese(this string x)
        {
            string[] cdata = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九" };
            // A sign and a decimal point are read as words, the decimals digit by digit: -2.5 gives
            // 负二点五.
            if (x.StartsWith("-")) return "负" + NumberToChinese(x.Substring(1));
            int point = x.IndexOf('.');
            if (point >= 0) return NumberToChinese(x.Substring(0, point)) + "点" + string.Concat(x.Substring(point + 1).Select(c => cdata[c - '0']));
            // The integer part is split into groups of four digits from the right. Each group is
            // read with 十, 百 and 千, then followed by its group word 万, 亿 or 万亿. ldisplay has four
            // entries, so this covers up to sixteen digits.
            string[] ldigits = { "", "十", "百", "千" };
            string[] ldisplay = { "", "万", "亿", "万亿" };
            string outString = "";
            int i = 0;
            // The leftmost group takes the remainder digits. For "10500", length 5 leaves
            // remainder 1, which gives count 2 with groups "1" and "0500".
            int lastzeroCount = x.Length % 4;
            int count;
            if (lastzeroCount > 0)
            {
                count = (x.Length / 4) + 1;
            }
            else
            {
                count = x.Length / 4;
            }
            for (int j = count; j > 0; j--)
            {
                int length = 4;
                if (j == count && lastzeroCount != 0)
                {
                    length = lastzeroCount;
                }
                string currentNumber = x.Substring(i, length);
                for (int x1 = currentNumber.Length, i1 = 0; i1 < x1; i1++)
                {
                    // Each character must be a digit; anything else makes Convert.ToInt32 throw.
                    int n = Convert.ToInt32(currentNumber.Substring(i1, 1));
                    if (n == 0)
                    {
                        // An all-zero input returns a single 零. The characters are checked
                        // directly, so values past Int32.MaxValue are handled as well.
                        if (x.Trim('0').Length == 0) { outString = cdata[0]; return outString; }
                        // A zero is written as 零 only when the next digit in its group is non-zero
                        // and the text does not already end in 零. So the group "0500" in "10500"
                        // adds one 零, giving 一万零五百.
                        if (i1 < x1 - 1 && Convert.ToInt32(currentNumber.Substring(i1 + 1, 1)) > 0 && !outString.EndsWith(cdata[n])) outString += cdata[n];
                    }
                    else
                    {
                        // A 1 in the tens place is dropped when nothing or a 零 precedes it, so
                        // "15" becomes 十五 rather than 一十五.
                        if (!(n == 1 && (outString.EndsWith(cdata[0]) | outString.Length == 0) && i1 == x1 - 2)) outString += cdata[n];
                        outString += ldigits[x1 - i1 - 1];
                    }
                }
                i += length;
                // Inner groups that are all zero get no group word; the leftmost group always gets
                // one.
                if (j < count)
                {
                    if (Convert.ToInt32(currentNumber) != 0) outString += ldisplay[j - 1];
                }
                else
                {
                    outString += ldisplay[j - 1];
                }
            }
            return outString;
        }

        [UsedImplicitly]
        public static string NumberToChinese(this int x)
        {
            return NumberToChinese(x.ToString());
        }

        [UsedImplicitly]
        public static string NumberToChinese(this float x)
        {
            // InvariantCulture keeps '.' as the decimal separator, which the string overload
            // splits on.
            return NumberToChinese(x.ToString(CultureInfo.InvariantCulture));
        }

        public static bool IsResourceExist(string packageName, string resourceName)
        {
            if (packageName == null || resourceName == null)
                return false;

            UIPackage package = UIPackage.GetByName(packageName);
            // A missing package and a missing item both give false.
            return package?.GetItemByName(resourceName) != null;
        }

        [UsedImplicitly]
        public static void TranslateComponent(PackageItem item)
        {
        }

        public static void SimulateClick(this GButton gButton, bool takeEnableIntoConsideration = true, bool hasDownEffect = true)
        {
            // By default a disabled button ignores the simulated click; passing false clicks it
            // anyway.
            if (gButton == null || (takeEnableIntoConsideration && !gButton.enabled))
                return;

            // onClick is invoked directly after FireClick so the registered click listeners run.
            gButton.FireClick(hasDownEffect);
            gButton.onClick.Call();
        }

        [UsedImplicitly]
        public static bool ClickOrRollOver(this GComponent gComponent)
        {
            if (gComponent == null)
                return false;

            GObject obj = GRoot.inst.touchTarget;
            // True when the current touch target is this component or one of its descendants.
            return gComponent == obj || gComponent.IsAncestorOf(obj);
        }

        #region 翻页操作

        public static void ScrollLeft(this GList gList)
        {
            ScrollPane scrollPane = gList.scrollPane;
            // Page mode is switched on only for this call, so the pane moves by a whole page
            // rather than by its scroll step. The earlier setting is then restored, and the other
            // three directions follow the same pattern.
            bool cache = scrollPane.pageMode;
            scrollPane.pageMode = true;
            scrollPane.ScrollLeft();
            scrollPane.pageMode = cache;
        }

        public static void ScrollRight(this GList gList)
        {
            ScrollPane scrollPane = gList.scrollPane;
            bool cache = scrollPane.pageMode;
            scrollPane.pageMode = true;
            scrollPane.ScrollRight();
            scrollPane.pageMode = cache;
        }

        public static void ScrollUp(this GList gList)
        {
            ScrollPane scrollPane = gList.scrollPane;
            bool cache = scrollPane.pageMode;
            scrollPane.pageMode = true;
            scrollPane.ScrollUp();
            scrollPane.pageMode = cache;
        }

        public static void ScrollDown(this GList gList)
        {
            ScrollPane scrollPane = gList.scrollPane;
            bool cache = scrollPane.pageMode;
            scrollPane.pageMode = true;
            scrollPane.ScrollDown();
            scrollPane.pageMode = cache;
        }

        #endregion
    }
}
