/*
 * Describes one crafting ingredient as a match rule over building setting names made of a capital
 * letter and a digit, such as "B3". The asset picks a mode, and Pattern_Regex turns that mode into
 * an anchored regular expression, which IsMatch then tests against a name. The static helpers read
 * the digit back out of such a name and return it as a level.
 */
using System;
using System.Text.RegularExpressions;
using Utility.DataSystem;

namespace DataSystem
{
    [Serializable]
    public class BuildingCraftIngredientSettingObject : SettingObject<BuildingCraftIngredientSetting>
    {
        public BuildingCraftIngredientSetting.IngredientTypes ingredientType;

        public BuildingSettingObject fixedIngredient;

        public string category = "A";

        public int level = 1;
    }

    public class BuildingCraftIngredientSetting : Setting<BuildingCraftIngredientSettingObject>
    {
        public enum IngredientTypes
        {
            Category_Level,
            Category,
            Level,
            Wildcard
        }

        #region implementation

        private static Regex regex_ExtractLevelFromSettingName;

        protected override void Init()
        {
        }

        public IngredientTypes IngredientType => SettingObject.ingredientType;

        public BuildingSetting FixedIngredient => SettingObject.fixedIngredient?.GetSetting();

        /// <summary>
        /// Only Category_Level entries can report a fixed ingredient; a fixed building set on an
        /// entry of any other mode is ignored here.
        /// </summary>
        public bool HasFixedIngredient => IngredientType == IngredientTypes.Category_Level && FixedIngredient != null;

        public bool IsMatch(string buildingSettingName) => Regex.IsMatch(buildingSettingName, Pattern_Regex, RegexOptions.CultureInvariant);

        public string Pattern_Regex
        {
            get
            {
                switch (IngredientType)
                {
                    case IngredientTypes.Category_Level:
                        // Matches one exact name: the fixed building's name when one is set,
                        // otherwise this ingredient's own setting name, e.g. "^C2$".
                        return $"^{FixedIngredient?.SettingName ?? SettingName}$";

                    case IngredientTypes.Category:
                        // Category "A" gives "^A[0-9]$", which matches A0 through A9. The category
                        // text is inserted unescaped, so it is read as regex syntax.
                        return $"^{Category}[0-9]$";

                    case IngredientTypes.Level:
                        // Level 3 gives "^[A-Z]3$", which matches A3 through Z3.
                        return $"^[A-Z]{Level}$";

                    case IngredientTypes.Wildcard:
                        return "^[A-Z][0-9]$";

                    default:
                        // An empty pattern matches any input, so IsMatch returns true for an
                        // unknown mode.
                        return string.Empty;
                }
            }
        }

        public string Category => SettingObject.category;

        public int Level => SettingObject.level;

        /// <summary>
        /// Built on first use and cached in the static field; group 1 captures the single digit
        /// after the letter.
        /// </summary>
        public static Regex Regex_ExtractLevelFromSettingName => regex_ExtractLevelFromSettingName ?? (regex_ExtractLevelFromSettingName = new Regex(pattern: "^[A-Z]([0-9])$"));

        public static int Parse_SettingNameToLevel(string sourceSettingName)
        {
            // For a name that does not match, such as "AB" or "A10", the group value is empty,
            // TryParse fails and level stays 0.
            int.TryParse(Regex_ExtractLevelFromSettingName.Match(sourceSettingName).Groups[1].Value, out var level);
            return level;
        }

        public static int Parse_SettingNameToLevel(Setting sourceSetting)
        {
            // A null setting returns 0, the same result as a name that does not match.
            if (sourceSetting == null) return 0;

            int.TryParse(Regex_ExtractLevelFromSettingName.Match(sourceSetting.SettingName).Groups[1].Value, out var level);
            return level;
        }

        #endregion implementation
    }
}
