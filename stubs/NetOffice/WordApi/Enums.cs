// Stand-in for Word's object model (NetOffice): the Word enumerations used, with Word's values.
namespace NetOffice.WordApi.Enums
{
    /// <summary>
    /// Only the members used are declared; other Word values still cast to these types, but they
    /// have no names here.
    /// </summary>
    public enum WdAlertLevel { wdAlertsAll = -1, wdAlertsMessageBox = -2, wdAlertsNone = 0 }

    public enum WdColor { wdColorAutomatic = -16777216, wdColorYellow = 65535 }

    public enum WdColorIndex { wdNoHighlight = 0, wdYellow = 7, wdWhite = 8 }

    public enum WdContentControlAppearance { wdContentControlBoundingBox = 0, wdContentControlTags = 1, wdContentControlHidden = 2 }

    public enum WdContentControlType
    {
        wdContentControlRichText = 0,
        wdContentControlText = 1,
        wdContentControlPicture = 2,
        wdContentControlComboBox = 3,
        wdContentControlDropdownList = 4,
        wdContentControlBuildingBlockGallery = 5,
        wdContentControlDate = 6,
        wdContentControlGroup = 7,
        wdContentControlCheckBox = 8,
        wdContentControlRepeatingSection = 9
    }

    public enum WdCursorType { wdCursorWait = 0, wdCursorNormal = 2 }

    public enum WdDocumentType { wdTypeDocument = 0, wdTypeTemplate = 1 }

    public enum WdExportFormat { wdExportFormatPDF = 17 }

    public enum WdFindWrap { wdFindStop = 0 }

    public enum WdReplace { wdReplaceNone = 0, wdReplaceOne = 1, wdReplaceAll = 2 }

    public enum WdInformation
    {
        wdWithInTable = 12,
        wdStartOfRangeRowNumber = 13,
        wdEndOfRangeRowNumber = 14,
        wdMaximumNumberOfRows = 15,
        wdStartOfRangeColumnNumber = 16,
        wdEndOfRangeColumnNumber = 17,
        wdMaximumNumberOfColumns = 18,
        wdInHeaderFooter = 28,
        wdHeaderFooterType = 33,
        wdInContentControl = 46
    }

    public enum WdLineStyle { wdLineStyleNone = 0, wdLineStyleSingle = 1 }

    public enum WdOutlineLevel
    {
        wdOutlineLevel1 = 1, wdOutlineLevel2 = 2, wdOutlineLevel3 = 3, wdOutlineLevel4 = 4, wdOutlineLevel5 = 5,
        wdOutlineLevel6 = 6, wdOutlineLevel7 = 7, wdOutlineLevel8 = 8, wdOutlineLevel9 = 9, wdOutlineLevelBodyText = 10
    }

    public enum WdPreferredWidthType { wdPreferredWidthAuto = 1, wdPreferredWidthPoints = 3 }

    public enum WdRevisionsMarkup { wdRevisionsMarkupNone = 0, wdRevisionsMarkupAll = 2 }

    public enum WdRulerStyle { wdAdjustNone = 0 }

    public enum WdSaveFormat { wdFormatFilteredHTML = 10, wdFormatDocumentDefault = 16 }

    public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdSaveChanges = -1, wdPromptToSaveChanges = -2 }

    public enum WdStoryType { wdMainTextStory = 1, wdCommentsStory = 4, wdPrimaryHeaderStory = 7 }

    public enum WdUnits
    {
        wdCharacter = 1,
        wdWord = 2,
        wdParagraph = 4,
        wdStory = 6,
        wdRow = 10,
        wdCell = 12,
        wdTable = 15
    }

    public enum WdViewType { wdPrintView = 3 }

    public enum WdWindowState { wdWindowStateNormal = 0, wdWindowStateMaximize = 1 }
}
