using NorvoNor;
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;

namespace ZenroRa
{
     public class ReportSharing
   {
      /// <summary>
      /// Any format not listed, including the default, maps to xlsx, which may not match the file's
      /// real format.
      /// </summary>
      public static string FileFormat2Extension(XlFileFormat eFileFormat)
      {
         string strExtension = "xlsx";
         switch(eFileFormat)
         {
            case XlFileFormat.xlOpenXMLWorkbook:
               strExtension = "xlsx"; break;
            case XlFileFormat.xlOpenXMLWorkbookMacroEnabled:
               strExtension = "xlsm"; break;
            case XlFileFormat.xlExcel8:
               strExtension = "xls"; break;
            case XlFileFormat.xlExcel12:
               strExtension = "xlsb"; break;
         } //switch
         return strExtension;
      }
      public static void OnDocumentSnapshot()
      {
         // as soon as this method finished control will return
         // back to Excel and it will execute the code scheduled
         // in a delegate below. This allows us to display Save
         // file dialog from main Excel window thread and not from
         // a thread that the context menu operates in
         System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeQueued(() => 
         {
             // Redraws and events are paused while the copies are opened and closed, and resumed
             // when the scope ends.
             using (new PauseExcelWindowRedrawsAndEvents(false, true))
             {
                 using (new ProgressScope(false, Properties.Resources.Progress_Title_Report_Upload, false)
                     )
                 {
                     Workbook activewb = NeonGlobals.excelApplication.ActiveWorkbook;
                     // let user select the filename to download to
                     SaveFileDialog saveFileDialog = new SaveFileDialog();
                     // The dialog filter always offers xlsx, whatever the format of the active
                     // workbook.
                     saveFileDialog.Filter = string.Format(Properties.Resources.Document_Download_File_Save, "xlsx");
                     saveFileDialog.FilterIndex = 1;
                     saveFileDialog.FileName = activewb.Name;
                     saveFileDialog.RestoreDirectory = true;
                     if (saveFileDialog.ShowDialog() != DialogResult.OK)
                     {
                         return;
                     }
                     string targetFile = saveFileDialog.FileName;
                     string strTempDir = "";
                     string strTempFile = "";
                     try
                     {
                         // save the source file to temp
                         ProgressScope.UpdateSummary(Properties.Resources.Progress_Summary_Report_Upload_Copying);

                         // A folder named with a new GUID keeps parallel snapshots from colliding
                         // and lets the finally block remove everything in one call.
                         strTempDir = string.Format("{0}{1}", Path.GetTempPath(), Guid.NewGuid().ToString());
                         Directory.CreateDirectory(strTempDir);
                         // The temp extension follows the source format so SaveCopyAs writes a
                         // file Excel can reopen under that name.
                         strTempFile = string.Format("{0}\\{1}.{2}", strTempDir,
                             "document", FileFormat2Extension(activewb.FileFormat));
                         // SaveCopyAs leaves the open workbook, its path and its unsaved state as
                         // they were; only the copy is changed below.
                         activewb.SaveCopyAs(strTempFile);

                         // open it back and chnage EBR formulas to real data
                         ProgressScope.UpdateSummary(Properties.Resources.Progress_Summary_Report_Upload_Opening_Temp);
                         var tempFileWb = NeonGlobals.excelApplication.Workbooks.Open(strTempFile);
                         if (NeonExtensions.NotNull(tempFileWb))
                         {
                             // Formula replacement runs on the copy and is saved by Close(true);
                             // the source workbook keeps its live formulas.
                             try
                             {
                                 UiApi.NeonFormulaDataStorage.ReplaceEBRWithValues(tempFileWb);
                             }
                             catch
                             {
                                 tempFileWb.Close(false);
                                 throw;
                             }
                             // The copy is closed before File.Copy so the file is no longer held
                             // open by Excel; the third argument overwrites an existing target.
                             tempFileWb.Close(true);
                             // copy temp file to final file
                             File.Copy(strTempFile, targetFile, true);
                             // cpoy temp file to final file, and open it for user's future usage

                             // Excel cannot hold two workbooks with the same name, so the copy is
                             // only opened when its name differs from the active workbook.
                             if (string.Equals(Path.GetFileName(targetFile), activewb.Name, StringComparison.OrdinalIgnoreCase))
                             {
                                 return;
                             }
                             var outFileWb = NeonGlobals.excelApplication.Workbooks.Open(targetFile);
                             if (NeonExtensions.NotNull(outFileWb))
                             {
                                 // The sheet with the source's active name is activated; if that
                                 // name is missing, the indexer throws and is reported by the
                                 // general catch.
                                 outFileWb.Sheets[activewb.ActiveSheet.Name].Activate();
                             }
                         }
                     }
                     catch (NorvoNor.UiApi.ApiError apiErr)
                     {
                         apiErr.Handle();
                     }
                     catch (Exception exUnexpectedError)
                     {
                         UserNotification.ShowMessage(exUnexpectedError);
                     }
                     finally
                     {
                         // Only a created path is deleted, so leaving before the folder exists
                         // skips cleanup.
                         if (string.IsNullOrEmpty(strTempDir) == false)
                         {
                             Directory.Delete(strTempDir, true);
                         }
                     }
                 }
             }
        });
      } //OnDocumentSnapshot
   }
}
