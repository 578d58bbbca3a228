/*
 * Downloads documents from the repository into files the user chooses and opens them, and uploads
 * a copy of the active document, with its data passed through BlankOutData, to a chosen repository
 * item. On the download path, the repository dropdown's selection callback runs OnDocumentDownload
 * inside office automation and a progress scope. The response bytes are written to disk and
 * opened, and UpdateChangeId stores the response's change id in the workbook's shared binding. On
 * the upload path, the target comes from the existing binding or from a modal repository browser.
 * OnDocumentUploadSelected queues the upload and uses the binding's change id, then records the
 * change id that comes back. The shared binding stored in the workbook through
 * Document2ContentBinding is the state that both paths read and write.
 */
using RestSharp;
using System;
using System.Linq;
using System.Windows.Forms;
using NorvoNor.UiApi;
using System.IO;
using System.Windows.Threading;

namespace NorvoNor.Helpers
{
    public class ReportSharing
    {
        /// <summary>
        /// Only the "RepositoryDropdown" id opens anything; any other id returns without effect.
        /// The current document id is passed so the browser can mark the active item.
        /// </summary>
        public static void ShowDocumentDownloadDropdown(string sDropdownID, System.Drawing.Rectangle rcDropdown)
        {
            if (sDropdownID == "RepositoryDropdown")
            {
                string sActiveRepoItem = Document2ContentBinding.GetCurrentDocumentId();
                RepositoryBrowserDlg.DisplayDropdown(RepositoryBrowserDlg.RepositoryType.DocumentDownload, sActiveRepoItem, rcDropdown, OnDocumentDownloadDropdownSelected, OnDocumentDownloadItemDeleted, OnDocumentDownloadDropdownClosed);
            }
        }

        private static void OnDocumentDownloadDropdownClosed(bool sSelectedItem)
        {
        }

        private static void OnDocumentDownloadItemDeleted(string sDeletedItemArtifactId)
        {
        }

        /// <summary>
        /// The download runs inside ExecuteOfficeAutomation, under a progress scope titled with the
        /// item name. Only the DocumentDownload type starts it. The method returns true whatever
        /// the download's outcome, because OnDocumentDownload reports its own errors.
        /// </summary>
        private static bool OnDocumentDownloadDropdownSelected(RepositoryBrowserDlg.RepositoryType eRepoType, RepositoryTreeItem oSelectedItem, string sNewName)
        {
            NorvoNorCF.Get.ExecuteOfficeAutomation(() =>
            {
                using (ProgressScope oScope = new ProgressScope(false, string.Format(Properties.Resources.Progress_Title_Opening_Repository_Item, oSelectedItem.name)))
                {
                    switch (eRepoType)
                    {
                        case RepositoryBrowserDlg.RepositoryType.DocumentDownload:
                            OnDocumentDownload(oSelectedItem.id, oSelectedItem.name);
                            break;
                        default:
                            break;
                    }
                }
            });
            return true;
        }

        public static void OnDocumentDownload(string sId, string sName)
        {
            try
            {
                IRestResponse oResponse = DocumentAPI.DownloadDocumentFile(sId);
                // A null response or a body with no bytes ends silently, and no save dialog is
                // shown.
                if (oResponse.IsNull() || oResponse.RawBytes.IsNull() || oResponse.RawBytes.Count() <= 0)
                {
                    return;
                }

                // The extension defaults to xlsx. The header name is matched case-insensitively,
                // and only the text after the last dot is kept: "report.docx" gives "docx", ".pdf"
                // gives "pdf", and "csv" stays "csv".
                string filter = "xlsx";
                Parameter oParam = oResponse.Headers.FirstOrDefault(oHeader => String.Compare(oHeader.Name, "X-IXBELOR-fileExtension", true) == 0);
                if (oParam.NotNull())
                {
                    filter = oParam.Value.ToString();
                    int nFind = filter.LastIndexOf('.');
                    if (nFind >= 0)
                    {
                        filter = filter.Substring(nFind + 1);
                    }
                }

                SaveFileDialog file = new SaveFileDialog();
                file.Filter = string.Format(Properties.Resources.Document_Download_File_Save, filter);
                file.FilterIndex = 1;
                file.FileName = sName;
                file.RestoreDirectory = true;
                if (file.ShowDialog() == DialogResult.OK)
                {
                    string sFileName = file.FileName;
                    // FileMode.Create overwrites an existing file of the chosen name rather than
                    // appending.
                    using (FileStream stream = File.Open(sFileName, FileMode.Create))
                    {
                        if (stream.IsNull())
                        {
                            return;
                        }

                        stream.Write(oResponse.RawBytes, 0, oResponse.RawBytes.Count());
                        stream.Flush();
                        // The stream is closed here, before OpenDocument, instead of at the end of
                        // the using block, so this stream no longer holds the file when it is
                        // opened.
                        stream.Close();

                        object oWBook = NorvoNorCF.Get.OpenDocument(sFileName);

                        // Passing true saves the workbook after the change id is written, so the
                        // downloaded file on disk carries the binding.
                        UpdateChangeId(sId, oResponse, oWBook, true);

                        // Activation is deferred through the current dispatcher rather than run
                        // inside this call.
                        Dispatcher.CurrentDispatcher.InvokeQueued(() =>
                        {
                            NorvoNorCF.Get.ActivateDocument(oWBook);
                            NorvoNorCF.Get.ActivateSpotlightRibbonTab();
                        });
                    }
                }
            }
            catch (ApiError oError)
            {
                // API errors use their own handling; any other exception is shown to the user as a
                // message.
                oError.Handle();
            }
            catch (Exception oError)
            {
                UserNotification.ShowMessage(oError);
            }
        }

        /// <summary>
        /// Does nothing when the response is null, has no changeId header, or the workbook has no
        /// shared binding. Otherwise it stores the header value, fetches server properties with a
        /// further API call, and writes the binding back. It saves only when bSave is true.
        /// </summary>
        static void UpdateChangeId(string sDocumentId, IRestResponse oResponse, object oWBook, bool bSave)
        {
            if (oResponse.IsNull())
            {
                return;
            }
            Document2ContentBinding.SharedDocumentContent oSharedBinding = null;
            Parameter oParam = oResponse.Headers.FirstOrDefault(oHeader => String.Compare(oHeader.Name, "X-IXBELOR-changeId", true) == 0);
            if (!oParam.NotNull() || !Document2ContentBinding.GetSharedDocumentBinding(out oSharedBinding, oWBook))
            {
                return;
            }
            oSharedBinding.m_sChangeId = oParam.Value.ToString();
            oSharedBinding.SetServerProperties(DocumentAPI.GetProperties(sDocumentId));
            Document2ContentBinding.SetBinding(oSharedBinding, oWBook);
            if (bSave)
            {
                NorvoNorCF.Get.SaveDocument(oWBook);
            }

        }

        /// <summary>
        /// A document already bound to a shared report is re-uploaded to that report after
        /// confirmation, with empty artifact id and name arguments, unless bUploadAs is set.
        /// Declining the confirmation aborts. In every other case the modal browser opens with the
        /// active document's name as the default.
        /// </summary>
        public static void OnDocumentUpload(bool bUploadAs = false)
        {
            Document2ContentBinding.SharedDocumentContent oSharedBinding = null;
            if (Document2ContentBinding.GetSharedDocumentBinding(out oSharedBinding))
            {
                if (oSharedBinding.IsSharedReportEx() && !bUploadAs)
                {
                    if (!UserNotification.Confirm(Properties.Resources.DocumentUpload_Confirm))
                    {
                        return;
                    }
                    OnDocumentUploadSelected(oSharedBinding.m_sReportName, oSharedBinding.m_sReportId, "", "");
                    return;
                }
            }
            RepositoryBrowserDlg.DisplayModal(RepositoryBrowserDlg.RepositoryType.DocumentUpload, false, NorvoNorCF.Get.GetActiveDocumentName(), "", "", OnDocumentUploadSelectedEx, OnDocumentUploadClose);

        }

        /// <summary>
        /// In the shown code this runs only on the temporary copy, never on the workbook the user
        /// has open.
        /// </summary>
        static void BlankOutData(object oWorkbook)
        {
            NorvoNorCF.Get.BlankOutData(oWorkbook);
        }

        public static bool OnDocumentUploadSelectedEx(RepositoryBrowserDlg.RepositoryType eRepoType, RepositoryTreeItem oSelectedItem, string sNewName)
        {
            // A null selection is mapped to empty strings for name, id and artifact id instead of
            // being dereferenced.
            return OnDocumentUploadSelected((oSelectedItem.IsNull()) ? "" : oSelectedItem.name, (oSelectedItem.IsNull()) ? "" : oSelectedItem.id, (oSelectedItem.IsNull()) ? "" : oSelectedItem.artifactId, sNewName);
        }

        /// <summary>
        /// Returns true at once, because the real work is queued on the dispatcher, so the result
        /// says nothing about whether the upload succeeded.
        /// </summary>
        public static bool OnDocumentUploadSelected(string sSelectedItemName, string sSelectedItemId, string sSelectedItemArtefactId, string sNewName)
        {
            Dispatcher.CurrentDispatcher.InvokeQueued(() =>
            {
                NorvoNorCF.Get.ExecuteOfficeAutomation(() =>
                {
                    using (ProgressScope oScope = new ProgressScope(false, Properties.Resources.Progress_Title_Report_Upload))
                    {
                        object oWorkbook = NorvoNorCF.Get.ActiveDocument;
                        string sTemp = "";
                        string sDocName = "";
                        bool bSuccessfull = false;
                        bool bUpdatedSharedBinding = false;
                        Document2ContentBinding.SharedDocumentContent oSharedBindingOriginal = null;
                        try
                        {
                            ProgressScope.UpdateSummary(Properties.Resources.Progress_Summary_Report_Upload_Copying);
                            Document2ContentBinding.SharedDocumentContent oSharedBinding1 = null;
                            // The binding is rewritten when none exists, when it is not a shared
                            // report, or when its report id or name differs from the target.
                            if (!Document2ContentBinding.GetSharedDocumentBinding(out oSharedBinding1) || !oSharedBinding1.IsSharedReportEx() || (oSharedBinding1.NotNull() && (oSharedBinding1.m_sReportId != sSelectedItemId || oSharedBinding1.m_sReportName != sSelectedItemName)))
                            {
                                Document2ContentBinding.SharedDocumentContent oSharedBindingNew = new Document2ContentBinding.SharedDocumentContent();
                                if (oSharedBinding1.NotNull())
                                {
                                    // A clone is kept so the finally block can restore it. The
                                    // existing object is then reused so its other fields carry
                                    // over, and its change id is cleared because that id belonged
                                    // to another report.
                                    oSharedBindingOriginal = oSharedBinding1.Clone();
                                    oSharedBindingNew = oSharedBinding1;
                                    oSharedBindingNew.m_sChangeId = "";
                                }
                                oSharedBindingNew.m_sChangeId = "";
                                oSharedBindingNew.m_sReportId = sSelectedItemId;
                                oSharedBindingNew.m_sReportName = sSelectedItemName;

                                Document2ContentBinding.SetBinding(oSharedBindingNew, oWorkbook);
                                bUpdatedSharedBinding = true;
                            }
                            string sChangeId = "";
                            // The binding is read again: sChangeId is empty after a rebind, or
                            // holds the stored id when the target is unchanged.
                            if (Document2ContentBinding.GetSharedDocumentBinding(out oSharedBinding1))
                            {
                                sChangeId = oSharedBinding1.m_sChangeId;
                            }

                            // Each upload gets its own folder named by a new GUID, for example
                            // "<temp>\<guid>\document.xlsx". GetTempPath already ends with a
                            // separator, so plain concatenation works.
                            sTemp = string.Format("{0}{1}", System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
                            System.IO.Directory.CreateDirectory(sTemp);

                            sDocName = string.Format("{0}\\{1}.{2}", sTemp, "document", NorvoNorCF.Get.GetDocumentExtension(oWorkbook));
                            // Saving a copy leaves the open workbook untouched; only the copy is
                            // processed and sent.
                            NorvoNorCF.Get.SaveCopyAs(oWorkbook, sDocName);


                            ProgressScope.UpdateSummary(Properties.Resources.Progress_Summary_Report_Upload_Opening_Temp);
                            object oTempWorkbook = NorvoNorCF.Get.OpenDocument(sDocName);
                            if (oTempWorkbook != null)
                            {
                                BlankOutData(oTempWorkbook);

                                // The copy is closed before uploading so the file at sDocName is
                                // what gets sent, and the user's workbook is activated again.
                                NorvoNorCF.Get.CloseDocument(oTempWorkbook, true);
                                NorvoNorCF.Get.ActivateDocument(oWorkbook);
                            }
                            else
                            {
                                // Returning here still runs the finally block, which restores the
                                // binding and deletes the temp folder.
                                return;
                            }
                            ProgressScope.UpdateSummary(Properties.Resources.Progress_Summary_Report_Upload_Uploading);
                            IRestResponse oResponse = DocumentAPI.UploadDocumentFile(sSelectedItemId, sChangeId, sDocName, RepositoryBrowserDlg.GetRepositoryTypeEx(RepositoryBrowserDlg.RepositoryType.DocumentUpload));

                            // bSave is false, so the new change id goes into the open workbook's
                            // binding without saving it.
                            UpdateChangeId(sSelectedItemId, oResponse, oWorkbook, false);

                            UserNotification.ShowMessage(ApiError.GetPublishedResult(oResponse.Content, Properties.Resources.Document_Upload_Success));

                            bSuccessfull = true;
                        }
                        catch (ApiError oError)
                        {
                            oError.Handle();
                        }
                        catch (Exception oError)
                        {
                            UserNotification.ShowMessage(oError);
                        }
                        finally
                        {
                            // Rollback happens only when this call changed the binding and the
                            // upload did not finish. The saved clone is restored, or the binding
                            // is deleted if none existed before.
                            if (!bSuccessfull && bUpdatedSharedBinding)
                            {
                                if (oSharedBindingOriginal.NotNull())
                                {
                                    Document2ContentBinding.SetBinding(oSharedBindingOriginal, oWorkbook);
                                }
                                else
                                {
                                    Document2ContentBinding.DeleteBinding<Document2ContentBinding.SharedDocumentContent>(oWorkbook);
                                }
                            }
                            if (!string.IsNullOrEmpty(sTemp))
                            {
                                // The temp folder and the copy are removed recursively on success
                                // and on failure alike.
                                System.IO.Directory.Delete(sTemp, true);
                            }
                        }
                    }
                });
            });
            return true;
        }

        public static void OnDocumentUploadClose(bool bMemberSelected)
        {

        }
    }
}
