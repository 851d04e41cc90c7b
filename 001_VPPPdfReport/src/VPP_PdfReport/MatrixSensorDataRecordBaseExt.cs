/*
 * Turns the remark list of a matrix sensor data record into report text and into ordered marker
 * lists. Each text method filters RemarkList by marker type, sorts the matches newest first and
 * numbers them counting down from the match count, so the newest entry gets the highest number and
 * the oldest gets #1. Captions come from PdfOptionsScreen.GetPluginStringResource, and each entry
 * is written as "- caption #n ( time ):", then the text, then a blank line. When RemarkList is
 * null or empty, the text methods return the record's Remarks string and the list methods return a
 * new empty list.
 */
using MeasuringComponents.Pressure.MatrixSensor;
using System.Collections.Generic;
using System.Linq;

namespace VPP_PdfReport
{
    public static class MatrixSensorDataRecordBaseExt
    {
        //--------------------------------------------------------------------
        public static string OrderedRemarkText(this MatrixSensorDataRecordBase dataRecord)
        {
            // A non-empty list with no matching items yields an empty string, not Remarks.
            if (dataRecord.RemarkList != null && dataRecord.RemarkList.Count > 0)
            {
                string remarkText = "";

                // Liste mit den LiveComment-Kommentaren des aktiven Datensatzes
                var liveCommentItems = dataRecord.RemarkList.FindAll(it => it.MarkerType == VisuPress.CoreTypes.MarkerType.LiveComment);
                // The count taken after sorting is the starting number for the countdown. Live
                // comments and analyse markers are kept even when their Text is null or empty,
                // unlike classic remarks.
                liveCommentItems = liveCommentItems.OrderByDescending(x => x.CreationDateTime).ToList();
                int liveCommentItemNumbers = liveCommentItems.Count;

                // Liste mit den Analyse-Kommentaren des aktiven Datensatzes
                var analyseMarkerItems = dataRecord.RemarkList.FindAll(it => it.MarkerType == VisuPress.CoreTypes.MarkerType.AnalyseMarker);
                analyseMarkerItems = analyseMarkerItems.OrderByDescending(x => x.CreationDateTime).ToList();
                int analyseMarkerItemNumbers = analyseMarkerItems.Count;

                // Liste mit den ClassicRemark-Kommentaren  des aktiven Datensatzes
                var classicRemarkItems = dataRecord.RemarkList.FindAll(it => it.MarkerType == VisuPress.CoreTypes.MarkerType.None && (!(it.Text == null || it.Text == "")));
                classicRemarkItems = classicRemarkItems.OrderByDescending(x => x.CreationDateTime).ToList();
                int classicRemarkItemNumbers = classicRemarkItems.Count;

                // The whole classic block comes first, before any live or analyse marker, whatever
                // their times. Example: three classic remarks, newest to oldest, become #3, #2,
                // #1.
                foreach (var item in classicRemarkItems)
                {
                    string creationTimeString = item.CreationDateTimeString;
                    string str = string.Format("- {0} #{1}  ( {2} ):\r\n{3}\r\n\r\n", PdfOptionsScreen.GetPluginStringResource("RemarkText"), classicRemarkItemNumbers.ToString(), creationTimeString, item.Text);
                    remarkText += str;

                    classicRemarkItemNumbers--;
                }

                // Live and analyse markers are merged into one newest-first sequence, but each
                // type keeps its own counter. Example: analyse 10:00, live 10:05, analyse 10:10
                // gives Analyse #2, Live #1, Analyse #1. The sort is stable, so on equal times
                // live comments come before analyse markers.
                foreach (var item in liveCommentItems.Concat(analyseMarkerItems).OrderByDescending(x => x.CreationDateTime).ToList())
                {

                    if (item.MarkerType == VisuPress.CoreTypes.MarkerType.AnalyseMarker)
                    {
                        string str = string.Format("- {0} #{1}  ( {2} ):\r\n{3}\r\n\r\n", PdfOptionsScreen.GetPluginStringResource("AnalyseMarkerText"), analyseMarkerItemNumbers.ToString(), item.CreationDateTimeString, item.Text);
                        remarkText += str;
                        analyseMarkerItemNumbers--;
                    }

                    if (item.MarkerType == VisuPress.CoreTypes.MarkerType.LiveComment)
                    {
                        string str = string.Format("- {0} #{1}  ( {2} ):\r\n{3}\r\n\r\n", PdfOptionsScreen.GetPluginStringResource("LiveMarkerText"), liveCommentItemNumbers.ToString(), item.CreationDateTimeString, item.Text);
                        remarkText += str;
                        liveCommentItemNumbers--;
                    }
                }
                return remarkText;
            }
            // Reached only when RemarkList is null or empty.
            return dataRecord.Remarks;
        }
        //--------------------------------------------------------------------
        public static string OrderedDiagnosisRemarkText(this MatrixSensorDataRecordBase dataRecord)
        {
            if (dataRecord.RemarkList != null && dataRecord.RemarkList.Count > 0)
            {
                string remarkText = "";

                // Liste mit den DiagnosisMarker  des aktiven Datensatzes
                var diagnosisRemarkItems = dataRecord.RemarkList.FindAll(it => it.MarkerType == VisuPress.CoreTypes.MarkerType.DiagnosisMarker && (!(it.Text == null || it.Text == "")));
                // Only diagnosis markers with non-empty text are counted and numbered, so the
                // numbering matches the entries printed.
                diagnosisRemarkItems = diagnosisRemarkItems.OrderByDescending(x => x.CreationDateTime).ToList();
                int diagnosisRemarkItemNumbers = diagnosisRemarkItems.Count;

                foreach (var item in diagnosisRemarkItems)
                {
                    string creationTimeString = item.CreationDateTimeString;
                    string str = string.Format("- {0} #{1}  ( {2} ):\r\n{3}\r\n\r\n", PdfOptionsScreen.GetPluginStringResource("DiagnosisRemarkText"), diagnosisRemarkItemNumbers.ToString(), creationTimeString, item.Text);
                    remarkText += str;

                    diagnosisRemarkItemNumbers--;
                }

                
                return remarkText;
            }
            // The same Remarks fallback as the other text methods applies when there is no remark
            // list.
            return dataRecord.Remarks;
        }
        //--------------------------------------------------------------------
        public static string OrderedNoneMarkerText(this MatrixSensorDataRecordBase dataRecord)
        {
            if (dataRecord.RemarkList != null && dataRecord.RemarkList.Count > 0)
            {
                string remarkText = "";

              
                // Liste mit den ClassicRemark-Kommentaren  des aktiven Datensatzes
                var classicRemarkItems = dataRecord.RemarkList.FindAll(it => it.MarkerType == VisuPress.CoreTypes.MarkerType.None && (!(it.Text == null || it.Text == "")));
                classicRemarkItems = classicRemarkItems.OrderByDescending(x => x.CreationDateTime).ToList();
                // Produces the same text as the classic block that opens OrderedRemarkText,
                // without the marker entries.
                int classicRemarkItemNumbers = classicRemarkItems.Count;

                foreach (var item in classicRemarkItems)
                {
                    string creationTimeString = item.CreationDateTimeString;
                    string str = string.Format("- {0} #{1}  ( {2} ):\r\n{3}\r\n\r\n", PdfOptionsScreen.GetPluginStringResource("RemarkText"), classicRemarkItemNumbers.ToString(), creationTimeString, item.Text);
                    remarkText += str;

                    classicRemarkItemNumbers--;
                }

                

                return remarkText;
            }
            return dataRecord.Remarks;
        }

        //--------------------------------------------------------------------
        public static List<Talmevio.AppConstructionKit.AppControls.RemarkItem> GetOrderedAnalyseMarkerItems(this MatrixSensorDataRecordBase dataRecord)
        {
            if (dataRecord.RemarkList != null && dataRecord.RemarkList.Count > 0)
            {
                
                // Liste mit den Analyse-Kommentaren des aktiven Datensatzes
                var analyseMarkerItems = dataRecord.RemarkList.FindAll(it => it.MarkerType == VisuPress.CoreTypes.MarkerType.AnalyseMarker);
                // Sorted oldest first, unlike the text methods. ToList returns a new list, so
                // adding or removing entries does not change RemarkList.
                analyseMarkerItems = analyseMarkerItems.OrderBy(x => x.CreationDateTime).ToList();
           
                return analyseMarkerItems;
            }
            // Callers always receive a list here, never null, so they can iterate without a check.
            return new List<Talmevio.AppConstructionKit.AppControls.RemarkItem>();
        }

        //--------------------------------------------------------------------
        public static List<Talmevio.AppConstructionKit.AppControls.RemarkItem> GetOrderedLiveMarkerItems(this MatrixSensorDataRecordBase dataRecord)
        {
            if (dataRecord.RemarkList != null && dataRecord.RemarkList.Count > 0)
            {

                // Liste mit den Live-Kommentaren des aktiven Datensatzes
                var liveMarkerItems = dataRecord.RemarkList.FindAll(it => it.MarkerType == VisuPress.CoreTypes.MarkerType.LiveComment);
                // Oldest first; entries with empty text are kept, matching how OrderedRemarkText
                // treats live comments.
                liveMarkerItems = liveMarkerItems.OrderBy(x => x.CreationDateTime).ToList();

                return liveMarkerItems;
            }
            return new List<Talmevio.AppConstructionKit.AppControls.RemarkItem>();
        }
    }
}
