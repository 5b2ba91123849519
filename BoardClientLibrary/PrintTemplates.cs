using System;
using System.Collections.Generic;
using System.Linq;
using BoardBaseClasses;
using BoardSharedStructures;

namespace BoardClientLibrary
{
    public static partial class BoardClientUtils
    {
        /// <summary>
        /// The text of a print template cell with its placeholders filled in for the screen: @PageNumber,
        /// @Capsule, @Screen, @Title, @DataBase, @Selection, @UserName, and the dates and times the date and
        /// time window inserts (@DateLong, @DateExtendend, @DateMonth, @DateYear, @DateDay, @TimeLong,
        /// @Time24, @Time12).
        /// </summary>
        public static string ParseSubtitutionString(string text, Screen screen, int pageNumber = 1)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var now = DateTime.Now;
            var capsule = BoardContext.Current.CurrentCapsule;
            var connection = BoardServerInterface.BoardServerInterface.Connection;
            var values = new Dictionary<string, Func<string>>
            {
                { "@PageNumber", () => pageNumber.ToString() },
                { "@DateLong", () => now.ToString("D") },
                { "@DateExtendend", () => now.ToString("ddd, MMMM dd, yyyy") },
                { "@DateMonth", () => now.ToString("m") },
                { "@DateYear", () => now.ToString("y") },
                { "@DateDay", () => now.ToString("d") },
                { "@TimeLong", () => now.ToString("T") },
                { "@Time24", () => now.ToString("HH:mm") },
                { "@Time12", () => now.ToString("hh:mm tt") },
                { "@Capsule", () => capsule == null ? string.Empty : capsule.Name },
                { "@Screen", () => screen == null ? string.Empty : screen.ScreenName },
                { "@Title", () => screen == null ? string.Empty : string.IsNullOrEmpty(screen.FileName) ? screen.ScreenName : screen.FileName },
                { "@DataBase", () => screen == null ? string.Empty : screen.DefaultDatabase },
                { "@Selection", () => DescribeSelection(screen) },
                { "@UserName", () => connection == null ? string.Empty : connection.UserName }
            };
            foreach (var value in values.Where(v => text.Contains(v.Key)))
                text = text.Replace(value.Key, value.Value());
            return text;
        }

        /// <summary>The screen's selection on its database, e.g. "City: Milan, Rome".</summary>
        private static string DescribeSelection(Screen screen)
        {
            List<UserSelection> selections;
            if (screen == null || screen.DefaultDatabase == null || !screen.Filters.Selections.TryGetValue(screen.DefaultDatabase, out selections) || selections == null)
                return string.Empty;
            var dictionary = BoardContext.Current.GetDataDictionary(screen.DefaultDatabase);
            return string.Join("; ", selections.Select(s => dictionary.GetEntity(s.EntityIdx).Description + ": " + string.Join(", ",
                s.ElementsList.Select(e => BoardServerInterface.BoardServerInterface.GetElementByIdx(screen.DefaultDatabase, s.EntityIdx, e.ElementIdx).Description))));
        }
    }
}

namespace BoardCapsuleManager
{
    /// <summary>The print templates of a capsule, by Guid; they are saved with the capsule.</summary>
    public static class PrintTemplateManager
    {
        /// <summary>Null when the capsule has no template of that Guid.</summary>
        public static PrintTemplateData GetPrintTemplate(Capsule capsule, Guid guid)
        {
            PrintTemplateData data;
            return capsule.PrintTemplateList.TryGetValue(guid, out data) ? data : null;
        }

        public static void AddPrintTemplate(Capsule capsule, TemplatePageContent page, List<TemplateCellContent> cells, Guid guid)
        {
            capsule.PrintTemplateList.Add(guid, new PrintTemplateData { TemplatePage = page, TemplateCells = cells.ToList() });
        }

        public static void UpdatePrintTemplate(Capsule capsule, TemplatePageContent page, List<TemplateCellContent> cells, Guid guid)
        {
            capsule.PrintTemplateList[guid] = new PrintTemplateData { TemplatePage = page, TemplateCells = cells.ToList() };
        }

        public static void DeletePrintTemplate(Capsule capsule, Guid guid)
        {
            capsule.PrintTemplateList.Remove(guid);
        }
    }
}
