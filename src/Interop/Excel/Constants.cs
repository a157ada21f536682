using System;

namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the constants that are used by Microsoft Excel.
	public enum Constants
	{
		//
		// Summary:
		//     Right to left.
		xlRTL = -5004,
		//
		// Summary:
		//     Left to right.
		xlLTR = -5003,
		//
		// Summary:
		//     Context sense.
		xlContext = -5002,
		//
		// Summary:
		//     Latin (left to right).
		xlLatin = -5001,
		//
		// Summary:
		//     Bidirectional.
		xlBidi = -5000,
		//
		// Summary:
		//     At top of given ranges.
		xlTop = -4160,
		//
		// Summary:
		//     Simple plot.
		xlSimple = -4154,
		//
		// Summary:
		//     At right edge of given ranges.
		xlRight = -4152,
		//
		// Summary:
		//     Off.
		xlOff = -4146,
		//
		// Summary:
		//     Graphic notes only.
		xlNotes = -4144,
		//
		// Summary:
		//     None.
		xlNone = -4142,
		//
		// Summary:
		//     Module.
		xlModule = -4141,
		//
		// Summary:
		//     Manual calculation.
		xlManual = -4135,
		//
		// Summary:
		//     Low dispersion.
		xlLow = -4134,
		//
		// Summary:
		//     At left edge of given ranges.
		xlLeft = -4131,
		//
		// Summary:
		//     Contents wrap around paragraph edges.
		xlJustify = -4130,
		//
		// Summary:
		//     High dispersion.
		xlHigh = -4127,
		//
		// Summary:
		//     75 percent gray.
		xlGray75 = -4126,
		//
		// Summary:
		//     50 percent gray.
		xlGray50 = -4125,
		//
		// Summary:
		//     25 percent gray.
		xlGray25 = -4124,
		//
		// Summary:
		//     Formats.
		xlFormats = -4122,
		//
		// Summary:
		//     All cells, distributed.
		xlDistributed = -4117,
		//
		// Summary:
		//     Text size.
		xlCustom = -4114,
		//
		// Summary:
		//     Column summaries.
		xlCombination = -4111,
		//
		// Summary:
		//     Center on Sheet option.
		xlCenter = -4108,
		//
		// Summary:
		//     At bottom of given ranges.
		xlBottom = -4107,
		//
		// Summary:
		//     Default.
		xlAutomatic = -4105,
		//
		// Summary:
		//     Cell notes.
		xlAll = -4104,
		//
		// Summary:
		//     Three-dimensional surface.
		xl3DSurface = -4103,
		//
		// Summary:
		//     Three-dimensional bar.
		xl3DBar = -4099,
		//
		// Summary:
		//     Default.
		xlDefaultAutoFormat = -1,
		//
		// Summary:
		//     First.
		xlFirst = 0,
		//
		// Summary:
		//     Above cell.
		xlAbove = 0,
		//
		// Summary:
		//     Logical cursor movement in Visual (Right-to-Left) languages, Hebrew and Arabic.
		xlLogicalCursor = 1,
		//
		// Summary:
		//     Create a workbook with a single worksheet.
		xlClassic1 = 1,
		//
		// Summary:
		//     Last.
		xlLast = 1,
		//
		// Summary:
		//     On.
		xlOn = 1,
		//
		// Summary:
		//     In Place, column titles on right.
		xlBoth = 1,
		//
		// Summary:
		//     Norm, small icons only.
		xlIcons = 1,
		//
		// Summary:
		//     Short labels.
		xlShort = 1,
		//
		// Summary:
		//     Below cell.
		xlBelow = 1,
		//
		// Summary:
		//     Solid.
		xlSolid = 1,
		//
		// Summary:
		//     Square Linecaps.
		xlSquare = 1,
		//
		// Summary:
		//     System Code page.
		xlSystem = 1,
		//
		// Summary:
		//     Tiled borders.
		xlTiled = 1,
		//
		// Summary:
		//     General.
		xlGeneral = 1,
		//
		// Summary:
		//     Toolbar.
		xlToolbar = 1,
		//
		// Summary:
		//     Full script.
		xlFullScript = 1,
		//
		// Summary:
		//     Direct from formulas.
		xlTopToBottom = 1,
		//
		// Summary:
		//     Direct.
		xlDirect = 1,
		//
		// Summary:
		//     Formatting 4.0. Each worksheet creates a new workbook.
		xlWorksheet4 = 1,
		//
		// Summary:
		//     Fixed value.
		xlFixedValue = 1,
		//
		// Summary:
		//     Narrow.
		xlNarrow = 1,
		//
		// Summary:
		//     Excel menus.
		xlExcelMenus = 1,
		//
		// Summary:
		//     Double quotation marks.
		xlDoubleQuote = 1,
		//
		// Summary:
		//     Show value.
		xlShowValue = 2,
		//
		// Summary:
		//     Open.
		xlOpen = 2,
		//
		// Summary:
		//     Partial script.
		xlPartialScript = 2,
		//
		// Summary:
		//     Visual cursor movement.
		xlVisualCursor = 2,
		//
		// Summary:
		//     Percentage.
		xlPercent = 2,
		//
		// Summary:
		//     Cannot be made visible, even by coding or the VBE UI.
		xlVeryHidden = 2,
		//
		// Summary:
		//     Plus values.
		xlPlusValues = 2,
		//
		// Summary:
		//     Transparent.
		xlTransparent = 2,
		//
		// Summary:
		//     Formatting 4.0. Each chart creates a new workbook.
		xlChart4 = 2,
		//
		// Summary:
		//     Diamond.
		xlDiamond = 2,
		//
		// Summary:
		//     Toolbar button.
		xlToolbarButton = 2,
		//
		// Summary:
		//     Semiautomatic.
		xlSemiautomatic = 2,
		//
		// Summary:
		//     Strict.
		xlStrict = 2,
		//
		// Summary:
		//     Left in the TabStrip Moves from left to right.
		xlLeftToRight = 2,
		//
		// Summary:
		//     Mixed.
		xlMixed = 2,
		//
		// Summary:
		//     Add.
		xlAdd = 2,
		//
		// Summary:
		//     Corner.
		xlCorner = 2,
		//
		// Summary:
		//     Single quotation marks.
		xlSingleQuote = 2,
		//
		// Summary:
		//     Gregorian.
		xlGregorian = 2,
		//
		// Summary:
		//     Create a workbook with a single chart.
		xlClassic2 = 2,
		//
		// Summary:
		//     Single.
		xlSingle = 2,
		//
		// Summary:
		//     Contents.
		xlContents = 2,
		//
		// Summary:
		//     Lotus 1-2-3.
		xlLotusHelp = 2,
		//
		// Summary:
		//     Constants.
		xlConstants = 2,
		//
		// Summary:
		//     Horizontal orientation flag.
		xlBar = 2,
		//
		// Summary:
		//     Inside edge.
		xlInside = 2,
		//
		// Summary:
		//     Integer.
		xlInteger = 2,
		//
		// Summary:
		//     Maximum.
		xlMaximum = 2,
		//
		// Summary:
		//     Actually, this value means "To the left of the TabStrip" for Horizontal DisplayPrintOrder
		//     and "Above the TabStrip" for Vertical DisplayPrintOrder.
		xlColumn = 3,
		//
		// Summary:
		//     No Documents.
		xlNoDocuments = 3,
		//
		// Summary:
		//     Show percentage.
		xlShowPercent = 3,
		//
		// Summary:
		//     Minus values.
		xlMinusValues = 3,
		//
		// Summary:
		//     Mixed script.
		xlMixedScript = 3,
		//
		// Summary:
		//     Bidirectional calendar.
		xlBidiCalendar = 3,
		//
		// Summary:
		//     Subtract.
		xlSubtract = 3,
		//
		// Summary:
		//     Scale.
		xlScale = 3,
		//
		// Summary:
		//     Transparent.
		xlOpaque = 3,
		//
		// Summary:
		//     Triangle bars.
		xlTriangle = 3,
		//
		// Summary:
		//     Extended.
		xlExtended = 3,
		//
		// Summary:
		//     Wide.
		xlWide = 3,
		//
		// Summary:
		//     Partial.
		xlPartial = 3,
		//
		// Summary:
		//     Outside edge.
		xlOutside = 3,
		//
		// Summary:
		//     Worksheet in cell.
		xlWorksheetCell = 3,
		//
		// Summary:
		//     Wide labels.
		xlLong = 3,
		//
		// Summary:
		//     Hindi numerals.
		xlHindiNumerals = 3,
		//
		// Summary:
		//     Closed.
		xlClosed = 3,
		//
		// Summary:
		//     Create a workbook with 3 sheets.
		xlClassic3 = 3,
		//
		// Summary:
		//     Reference.
		xlReference = 4,
		//
		// Summary:
		//     Show label.
		xlShowLabel = 4,
		//
		// Summary:
		//     Complete.
		xlComplete = 4,
		//
		// Summary:
		//     Minimum.
		xlMinimum = 4,
		//
		// Summary:
		//     Single accounting.
		xlSingleAccounting = 4,
		//
		// Summary:
		//     Crosshatch.
		xlCross = 4,
		//
		// Summary:
		//     Mixed authorized scripts.
		xlMixedAuthorizedScript = 4,
		//
		// Summary:
		//     StError.
		xlStError = 4,
		//
		// Summary:
		//     Format 1.
		xlAccounting1 = 4,
		//
		// Summary:
		//     Multiply.
		xlMultiply = 4,
		//
		// Summary:
		//     Double opening quotation marks.
		xlDoubleOpen = 4,
		//
		// Summary:
		//     Next to axis.
		xlNextToAxis = 4,
		//
		// Summary:
		//     Excel 4.0 short style info.
		xlWorksheetShort = 5,
		//
		// Summary:
		//     Show label and percentage.
		xlShowLabelAndPercent = 5,
		//
		// Summary:
		//     Star plot.
		xlStar = 5,
		//
		// Summary:
		//     Double closing quotation marks.
		xlDoubleClosed = 5,
		//
		// Summary:
		//     Format 2.
		xlAccounting2 = 5,
		//
		// Summary:
		//     Formulas.
		xlFormula = 5,
		//
		// Summary:
		//     Floating toolbar.
		xlFloating = 5,
		//
		// Summary:
		//     Range style.
		xlFill = 5,
		//
		// Summary:
		//     Double accounting.
		xlDoubleAccounting = 5,
		//
		// Summary:
		//     Divide.
		xlDivide = 5,
		//
		// Summary:
		//     Horizontal TabStrip.
		xlWorkbookTab = 6,
		//
		// Summary:
		//     Short labels.
		xlChartShort = 6,
		//
		// Summary:
		//     Format 3.
		xlAccounting3 = 6,
		//
		// Summary:
		//     Cell in macro sheet.
		xlMacrosheetCell = 7,
		//
		// Summary:
		//     Center across selection.
		xlCenterAcrossSelection = 7,
		//
		// Summary:
		//     Cascade.
		xlCascade = 7,
		//
		// Summary:
		//     Color 1.
		xlColor1 = 7,
		//
		// Summary:
		//     All except borders.
		xlAllExceptBorders = 7,
		//
		// Summary:
		//     Circle.
		xlCircle = 8,
		//
		// Summary:
		//     Color 2.
		xlColor2 = 8,
		//
		// Summary:
		//     Title bar.
		xlTitleBar = 8,
		//
		// Summary:
		//     Color 3.
		xlColor3 = 9,
		//
		// Summary:
		//     Plus.
		xlPlus = 9,
		//
		// Summary:
		//     Desktop.
		xlDesktop = 9,
		//
		// Summary:
		//     Checker.
		xlChecker = 9,
		//
		// Summary:
		//     Picture format list 1.
		xlList1 = 10,
		//
		// Summary:
		//     75 percent gray, 16.67 percent black.
		xlSemiGray75 = 10,
		//
		// Summary:
		//     Last cell.
		xlLastCell = 11,
		//
		// Summary:
		//     Watch pane.
		xlWatchPane = 11,
		//
		// Summary:
		//     Light horizontal.
		xlLightHorizontal = 11,
		//
		// Summary:
		//     Picture format list 2.
		xlList2 = 11,
		//
		// Summary:
		//     Visible.
		xlVisible = 12,
		//
		// Summary:
		//     Light vertical.
		xlLightVertical = 12,
		//
		// Summary:
		//     Immediate pane.
		xlImmediatePane = 12,
		//
		// Summary:
		//     Picture format list 3.
		xlList3 = 12,
		//
		// Summary:
		//     3-D Effects 1.
		xl3DEffects1 = 13,
		//
		// Summary:
		//     Light downward diagonal.
		xlLightDown = 13,
		//
		// Summary:
		//     Debug pane.
		xlDebugCodePane = 13,
		//
		// Summary:
		//     3-D Effects 2.
		xl3DEffects2 = 14,
		//
		// Summary:
		//     Drawing object pane.
		xlDrawingObject = 14,
		//
		// Summary:
		//     Light upward diagonal.
		xlLightUp = 14,
		//
		// Summary:
		//     Gridline.
		xlGrid = 15,
		//
		// Summary:
		//     Local format 1.
		xlLocalFormat1 = 15,
		//
		// Summary:
		//     Local format 2.
		xlLocalFormat2 = 16,
		//
		// Summary:
		//     Criss-cross.
		xlCrissCross = 16,
		//
		// Summary:
		//     Text box.
		xlTextBox = 16,
		//
		// Summary:
		//     12.5 percent gray.
		xlGray16 = 17,
		//
		// Summary:
		//     Chart series.
		xlChartSeries = 17,
		//
		// Summary:
		//     Format 4.
		xlAccounting4 = 17,
		//
		// Summary:
		//     6.25 percent gray.
		xlGray8 = 18,
		//
		// Summary:
		//     Chart title.
		xlChartTitles = 18,
		//
		// Summary:
		//     Entire chart.
		xlEntireChart = 20,
		//
		// Summary:
		//     Gridline.
		xlGridline = 22
	}
}
