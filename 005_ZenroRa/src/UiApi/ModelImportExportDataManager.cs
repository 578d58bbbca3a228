/*
 * Handles the data export screen and moves model data files between the server and local disk. The
 * common methods exchange the screen UiObject the same way as the other screen wrappers. Export
 * posts that object, receives raw bytes, and lets the user save them through a save dialog; import
 * uploads a file the user picks. Both bypass ApiHelper.Execute and build RestSharp requests
 * directly. They set the static Utilities.BaseAddress first, which they share with every other
 * Utilities call.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Mime;
using ZenroRa.Properties;
using RestSharp;
using NorvoNor;
using NorvoNor.UiApi;
using static System.String;

namespace ZenroRa.UiApi
{
    class ModelImportExportDataManager
    {
        #region "Common"
            public static UiObject GetModelImportExportDataRequest(String applicationUrl, String authToken)
            {
                var sResource = "/api/ui/dataExport/get";
                var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + sResource, "GET", authToken);
                return uiObject;
            }

            public static UiObject GetModelImportExportData(String applicationUrl, String authToken, UiObject requestObject)
            {
                var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/dataExport/refresh", "POST", authToken, requestObject);
                return uiObject;
            }

            public static UiObject SaveModelImportExportData(String applicationUrl, String authToken, UiObject requestObject)
            {
                var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/dataExport/save", "POST", authToken, requestObject);
                return uiObject;
            }

            public static UiObject DeleteModelImportExportData(String applicationUrl, String authToken, UiObject requestObject)
            {
                var uiObject = ApiHelper.Execute<UiObject>(applicationUrl + "/api/ui/dataExport/delete", "POST", authToken, requestObject);
                return uiObject;
            }
        #endregion
        #region "Export"
            /// <summary>
            /// Errors are handled inside: an ApiError goes to its Handle method, any other
            /// exception is shown to the user, and the method returns normally either way.
            /// </summary>
            public static void ExportModelData(String applicationUrl, String authToken, UiObject requestObject)
            {
                try
                {
                    var restResponse = ExportData(applicationUrl, authToken, requestObject);
                    // When the response is missing or has no bytes, nothing happens, and no dialog
                    // is shown.
                    if (!restResponse.IsNull() && !restResponse.RawBytes.IsNull() && restResponse.RawBytes.Count() > 0)
                    {
                        var fileDialog = new System.Windows.Forms.SaveFileDialog();
                        fileDialog.Filter = Resources.ImportExport_buttonFileBrowse_Click_Spotlight_model_backup_files____zip____zip_All_files__________;
                        fileDialog.FilterIndex = 1;
                        fileDialog.RestoreDirectory = true;

                        // Pre-fills the dialog with the file name from the Content-Disposition
                        // header. For example, "attachment; filename=model.zip" gives "model.zip".
                        var miRequestContentHeader = restResponse.Headers.First(oParameter => oParameter.Name == "Content-Disposition");
                        if (miRequestContentHeader.NotNull())
                        {
                            var oContentDispositionHeader = new ContentDisposition(miRequestContentHeader.Value.ToString());
                            fileDialog.FileName = oContentDispositionHeader.FileName;
                        }

                        if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // FileMode.Create overwrites any existing file at the chosen path. All
                            // bytes are then written in a single call.
                            using (var fileStream = File.Open(fileDialog.FileName, FileMode.Create))
                            {
                                if (fileStream.IsNull())
                                    return;
                                fileStream.Write(restResponse.RawBytes, 0, restResponse.RawBytes.Count());
                                fileStream.Flush();
                                fileStream.Close();
                            }
                        }
                    }
                        
                }
                catch (ApiError ex)
                {
                    ex.Handle();
                }
                catch (Exception ex)
                {
                    UserNotification.ShowMessage(ex);
                }
            }

            /// <summary>
            /// Returns the raw IRestResponse rather than a deserialized object, which
            /// ExportModelData needs for RawBytes and Headers. It sets state, events and dirtyCells
            /// to null on the caller's object before serializing, so those fields stay null
            /// afterwards.
            /// </summary>
            private static IRestResponse ExportData(String sAppURL, String sAuthToken, UiObject requestObject)
            {
                // The base address is set before each request because the resource below is
                // relative to it.
                Utilities.BaseAddress = sAppURL;
                var request = new RestRequest(Method.POST);
                request.AddHeader("X-AUTH-TOKEN", sAuthToken);
                request.RequestFormat = DataFormat.Json;
                request.Resource = "/api/ui/dataExport/export";
                requestObject.state = null;
                requestObject.events = null;
                requestObject.dirtyCells = null;
                request.AddJsonBody(requestObject);
                return Utilities.ExecuteHttpRequestRaw(request);
            }
        #endregion
        #region "Import"
            /// <summary>
            /// Returns false when the user cancels the dialog, and true once the upload call
            /// returns. An ApiError is handled and then rethrown as a new Exception with an empty
            /// message. Other exceptions propagate unchanged.
            /// </summary>
            public static Boolean ImportModelData(String applicationUrl, String authToken)
            {
                try
                {
                    var oDialog = new System.Windows.Forms.OpenFileDialog();
                    oDialog.Filter = Resources.ImportExport_buttonFileBrowse_Click_Spotlight_model_backup_files____zip____zip_All_files__________;
                    oDialog.FilterIndex = 1;
                    oDialog.RestoreDirectory = true;

                    if (oDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return false;
                    }
                    Utilities.BaseAddress = applicationUrl;
                    var request = new RestRequest(Method.POST);
                    request.AddHeader("X-AUTH-TOKEN", authToken);
                    request.RequestFormat = DataFormat.Json;
                    request.Resource = "/api/ui/dataExport/import";
                    // Sends the chosen file as a multipart part named "file".
                    request.AddFile("file", oDialog.FileName);

                    // The response is not inspected, so only an exception stops the method from
                    // reporting success.
                    Utilities.ExecuteHttpRequestRaw(request);
                    return true;
                }
                catch (ApiError ex)
                {
                    ex.Handle();
                    throw new Exception("");
                }
            }
        #endregion

    }
}
