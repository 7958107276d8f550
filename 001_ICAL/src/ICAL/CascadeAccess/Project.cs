/*
 * Wraps an engine project to look up document classes and to rewrite a format locator from
 * FormatAnalysisSettings. UpdateFormatAnalysisSettings drives the rewrite: it sets all pages
 * active, rebuilds the regions, replaces the format definitions, then copies the search limits.
 * Region bounds arrive as percentages and are turned into factors by PercentToFactor before
 * reaching the engine. UpdateDatabaseLocatorRegions builds two regions the same way from
 * AseSettings.
 */
using System;
using ICAL.ComponentAccess;
using Kofax.Cascade.Project;
using Kofax.Cascade.FormatLoc;
using ICAL.CascadeAccess.Exceptions;
using ICAL.CascadeAccess.Data;

namespace ICAL.CascadeAccess
{
    public class Project : IProject
    {
        public CscProject CscProject { get; set; }

        /// <summary>
        /// A class exists when the project's indexer returns non-null for its name.
        /// </summary>
        public bool ClassExists(string className)
        {
            if (CscProject[className] != null)
                return true;
            else
                return false;
        }

        public IDocClass GetDocClassByName(string className)
        {
            // A missing class throws ClassDoesNotExistException rather than returning null.
            if (ClassExists(className))
                return new CascadeAccess.Class { CscClass = CscProject[className] };
            else
                throw new ClassDoesNotExistException();
        }

        public void UpdateFormatAnalysisSettings(string className, string fieldName, FormatAnalysisSettings settings)
        {
            // A class without a locator of this name is left unchanged, and no error is raised.
            if (!CscProject[className].Locators.ItemExists(fieldName))
                return;

            CscLocatorDef locatorDef = CscProject[className].Locators[fieldName];
            // The cast requires the locator method to be a format locator. Any other method throws
            // InvalidCastException.
            ICscFormatLocator formatLocator = (CscFormatLocator) locatorDef.LocatorMethod;

            // ActivePages is set to 255 first. UpdateRegions then denies the page background and,
            // when UseRegions is off, leaves the locator with no regions at all.
            UseAllPages(locatorDef);
            UpdateRegions(locatorDef, settings);
            UpdateLocatorExpressions(formatLocator, settings);

            formatLocator.FormatDefinitions.MaxGapBetweenWords = settings.MaxWordGap;
            formatLocator.FormatDefinitions.MaxWordCount = settings.MaxWordCount;
            formatLocator.FormatDefinitions.MaxAlternativeLength = settings.MaxWordLength;
            formatLocator.FormatDefinitions.MaxCompareDistance = settings.MaxDistance;
        }

        /// <summary>
        /// The background is always denied and existing regions are always cleared. Then, only if
        /// UseRegions is set, exactly three regions are added in the order FirstPage, MiddlePages,
        /// LastPage, which the GetRegion(0) to (2) calls below rely on.
        /// </summary>
        public void UpdateRegions(CscLocatorDef locatorDef, FormatAnalysisSettings settings)
        {
            locatorDef.LocatorRegions.SetBackgroundAccessibility(CscLocatorRegionBackgroundType.CscLocRegionBackgroundDeny);
            locatorDef.LocatorRegions.Clear();

            if (!settings.UseRegions)
                return;

            // Each region's active-pages value is 1, 2 or 4 when its page flag is on and 0 when it
            // is off, so a disabled page type still gets a region.
            int activePages001 = 0;
            if (settings.UseFirstPage)
                activePages001 = 1;
            int activePages002 = 0;
            if (settings.UseSubsequentPage)
                activePages002 = 2;
            int activePages003 = 0;
            if (settings.UseLastPage)
                activePages003 = 4;

            // Extents are right minus left and bottom minus top. With LeftFirst 10 and RightFirst
            // 60 the width is 50, which is passed on as 0.5.
            int regionFirstPageWidth = settings.RightFirst - settings.LeftFirst;
            int regionFirstPageHeight = settings.BottomFirst - settings.TopFirst;
            int regionMiddlePageWidth = settings.RightSubsequent - settings.LeftSubsequent;
            int regionMiddlePageHeight = settings.BottomSubsequent - settings.TopSubsequent;
            int regionLastPageWidth = settings.RightLast - settings.LeftLast;
            int regionLastPageHeight = settings.BottomLast - settings.TopLast;

            // A negative extent throws after the regions were already cleared, so the locator is
            // left without regions.
            if (regionFirstPageWidth < 0 || regionFirstPageHeight < 0 || regionMiddlePageWidth < 0 ||
                regionMiddlePageHeight < 0 || regionLastPageWidth < 0 || regionLastPageHeight < 0)
                throw new ArgumentException("Width and height must be 0 or higher");

            locatorDef.LocatorRegions.AddRegion("FirstPage", PercentToFactor(settings.LeftFirst), PercentToFactor(settings.TopFirst), PercentToFactor(regionFirstPageWidth), PercentToFactor(regionFirstPageHeight), 0, activePages001);
            locatorDef.LocatorRegions.AddRegion("MiddlePages", PercentToFactor(settings.LeftSubsequent), PercentToFactor(settings.TopSubsequent), PercentToFactor(regionMiddlePageWidth), PercentToFactor(regionMiddlePageHeight), 0, activePages002);
            locatorDef.LocatorRegions.AddRegion("LastPage", PercentToFactor(settings.LeftLast), PercentToFactor(settings.TopLast), PercentToFactor(regionLastPageWidth), PercentToFactor(regionLastPageHeight), 0, activePages003);
            // Marks each region's coordinates as percent-based, matching the factors passed to
            // AddRegion.
            locatorDef.LocatorRegions.GetRegion(0)[CscLocatorRegionUnitPercent.CscLocRegionUnitPercentAll] = true;
            locatorDef.LocatorRegions.GetRegion(1)[CscLocatorRegionUnitPercent.CscLocRegionUnitPercentAll] = true;
            locatorDef.LocatorRegions.GetRegion(2)[CscLocatorRegionUnitPercent.CscLocRegionUnitPercentAll] = true;
        }

        public void UpdateDatabaseLocatorRegions(CscLocatorDef locatorDef, AseSettings settings)
        {
            locatorDef.LocatorRegions.SetBackgroundAccessibility(CscLocatorRegionBackgroundType.CscLocRegionBackgroundDeny);
            locatorDef.LocatorRegions.Clear();

            // Both regions share one page value: 255 by default, or 1 when FirstPageOnly is set.
            // PageZone values are used directly as left, top, width and height, with no
            // right-minus-left step.
            int activePages = 255;
            if (settings.FirstPageOnly)
                activePages = 1;

            locatorDef.LocatorRegions.AddRegion("RegionA", PercentToFactor(settings.PageZoneA.Left), PercentToFactor(settings.PageZoneA.Top), PercentToFactor(settings.PageZoneA.Width), PercentToFactor(settings.PageZoneA.Height), 0, activePages);
            locatorDef.LocatorRegions.AddRegion("RegionB", PercentToFactor(settings.PageZoneB.Left), PercentToFactor(settings.PageZoneB.Top), PercentToFactor(settings.PageZoneB.Width), PercentToFactor(settings.PageZoneB.Height), 0, activePages);
            locatorDef.LocatorRegions.GetRegion(0)[CscLocatorRegionUnitPercent.CscLocRegionUnitPercentAll] = true;
            locatorDef.LocatorRegions.GetRegion(1)[CscLocatorRegionUnitPercent.CscLocRegionUnitPercentAll] = true;
        }

        private double PercentToFactor(Int32 percent)
        {
            // Divides by 100, so 25 gives 0.25 and 150 gives 1.5, while zero returns 0.0 directly.
            // No range check is made.
            double dbl = Convert.ToDouble(percent);

            if (percent == 0)
                return dbl;
            else
                return (dbl / 100);
        }

        private void UpdateLocatorExpressions(ICscFormatLocator formatLocator, FormatAnalysisSettings settings)
        {
            // Existing definitions are discarded, so the settings' list becomes the complete set,
            // and an empty list leaves none.
            formatLocator.FormatDefinitions.Clear();
            foreach(FormatDefinition formatDefinition in settings.FormatDefinitions)
            {
                // A null or empty expression and a null ignore-character list become empty
                // strings. Case and blank handling come from the global settings, inverted:
                // CaseSensitive false gives IgnoreCase true.
                var newExpression = formatLocator.FormatDefinitions.Add(String.IsNullOrEmpty(formatDefinition.Expression) ? String.Empty : formatDefinition.Expression);
                newExpression.IgnoreChars = formatDefinition.IgnoreChars == null ? String.Empty : formatDefinition.IgnoreChars;
                newExpression.FormatType = ConvertExpressionType(formatDefinition.CompareType);
                newExpression.IgnoreCase = !settings.CaseSensitive;
                newExpression.IgnoreBlanks = !settings.KeepSpaces;
            }
        }

        private static void UseAllPages(CscLocatorDef locatorDef)
        {
            locatorDef.LocatorRegions.ActivePages = 255;
        }

        private CscFormatDefinitionType ConvertExpressionType(FormatAnalysisCompareType compareType)
        {
            switch (compareType)
            {
                case FormatAnalysisCompareType.Levenshtein:
                    return CscFormatDefinitionType.Levenshtein;
                case FormatAnalysisCompareType.SimpleExpression:
                    return CscFormatDefinitionType.SimpleExpression;
                case FormatAnalysisCompareType.RegularExpression:
                    return CscFormatDefinitionType.RegularExpression;
                case FormatAnalysisCompareType.Trigram:
                    return CscFormatDefinitionType.Trigram;
                // Any compare type without a mapping throws ArgumentException naming compareType.
                default:
                    throw new ArgumentException("Invalid compare type", "compareType");
            }
        }

        public T unwrap<T>()
        {
            return (T)(object)CscProject;
        }

        public int ClassSettingsCount { get; }
    }
}
