/*
 * Makes the Excel ribbon ask again for the state of every control this add-in owns.
 * invalidateControls returns early when updates are suppressed or no ribbon is held. Otherwise it
 * first invalidates the shared NorvoNor ribbon and then invalidates each control id in turn,
 * ending with the signals controls through InvalidateSignalsControl. The static ribbon field is
 * the shared state, and both invalidation methods depend on it being non-null. getImage is a
 * per-control image callback: it passes the control's id to getImageEx, reports any exception to
 * the user and returns null in that case.
 */
using System;
using Microsoft.Office.Core;
using System.Drawing;
using Application = Microsoft.Office.Interop.Excel.Application;
using NorvoNor;
using System.Windows.Forms;

namespace ZenroRa
{
    public partial class Ribbon : IRibbonExtensibility
    {


        /// <summary>
        ///     Invalidates all UI components on the ribbon, starting with the common ribbon.
        /// </summary>
        public static void invalidateControls()
        {
            // The suppression check comes first, so while the flag is set nothing on either ribbon
            // is invalidated. Nothing is queued for later either, so controls change only when a
            // later call is made after the flag is cleared.
            if (DisableRibbonUpdates.IsDisableRibbonUpdates())
                return; // we've been told to ignore any ribbon invalidations; just return.

            // Every line below, and all of InvalidateSignalsControl, calls
            // ribbon.InvalidateControl. This single null check is what keeps the whole method from
            // throwing a NullReferenceException before a ribbon object has been stored.
            if (Ribbon.ribbon == null)
                return;

            // The shared ribbon is refreshed before this add-in's controls. There is no try/catch,
            // so if this call throws, none of the InvalidateControl calls below run and no local
            // control is refreshed.
            NorvoNor.Ribbon.invalidateControls();
            // InvalidateControl acts on one id at a time, so each control must be listed by name.
            // A control added to the ribbon but not listed here will not be re-queried by this
            // method, and keeps whatever state its callbacks last returned.
            ribbon.InvalidateControl(RibbonIdNeonTab);
            ribbon.InvalidateControl(RibbonIdNeonContext);
            ribbon.InvalidateControl(RibbonIdGroupMainTask);
            ribbon.InvalidateControl(RibbonIdTasks);
            ribbon.InvalidateControl(RibbonIdAdhocAnalysis);
            ribbon.InvalidateControl(RibbonIdFormattedReport);
            ribbon.InvalidateControl(RibbonIdEBRTask);
            ribbon.InvalidateControl(RibbonIdDesignModel);
            ribbon.InvalidateControl(RibbonIdAdminApplication);

            // Tenant and model administration
            ribbon.InvalidateControl(RibbonIdGroupTokenManagement);
            // Model and application administration groups are invalidated next to the token group,
            // so the three administration groups are re-evaluated in the same pass.
            ribbon.InvalidateControl(RibbonIdGroupModelAdministration);
            ribbon.InvalidateControl(RibbonIdGroupApplicationAdministration);
            // below are Run and Design subtasks
            ribbon.InvalidateControl(RibbonIdGroupRunAdhoc);
            // Subtask groups and buttons follow their parent groups. Order within the list does
            // not change the result, because each call only marks its own id for re-query.
            ribbon.InvalidateControl(RibbonIdGroupExternalSourceModel);
            ribbon.InvalidateControl(RibbonIdGroupAdminGroupManagement);
            ribbon.InvalidateControl(RibbonIdGroupAdhocOptions);
            ribbon.InvalidateControl(RibbonIdSubTasks);
            ribbon.InvalidateControl(RibbonIdRunAdhocView);
            ribbon.InvalidateControl(RibbonIdRunAdhocDrillThrough);
            ribbon.InvalidateControl(RibbonIdRunFormattedReport);
            ribbon.InvalidateControl(RibbonIdRunAdhocModeling);
            ribbon.InvalidateControl(RibbonIdRunAdhocFormula);
            ribbon.InvalidateControl(RibbonIdRunAdhocReport);
            ribbon.InvalidateControl(RibbonIdRunAdhocEBR);
            ribbon.InvalidateControl(RibbonIdRunAdhocPPT);
            ribbon.InvalidateControl(RibbonIdRunAdhocWORD);
            ribbon.InvalidateControl(RibbonIdDesignAdhocView);
            ribbon.InvalidateControl(RibbonIdDesignFormattedReport);
            ribbon.InvalidateControl(RibbonIdEBRSubtask);
            ribbon.InvalidateControl(RibbonIdDesignModelSetup);
            ribbon.InvalidateControl(RibbonIdDesignModelMap);
            ribbon.InvalidateControl(RibbonIdDesignModelDimension);
            ribbon.InvalidateControl(RibbonIdDesignModelAttribute);
            ribbon.InvalidateControl(RibbonIdDesignModelFormula);
            ribbon.InvalidateControl(RibbonIdDesignModelScope);
            ribbon.InvalidateControl(RibbonIdDesignModelCalculation);
            ribbon.InvalidateControl(RibbonIdDesignModelValidation);
            ribbon.InvalidateControl(RibbonIdDesignModelPermission);
            ribbon.InvalidateControl(RibbonIdDesignModelLookup);
            ribbon.InvalidateControl(RibbonIdDesignModelVariables);
            ribbon.InvalidateControl(RibbonIdDesignVariables);
            ribbon.InvalidateControl(RibbonIdDesignModelLocking);
            ribbon.InvalidateControl(RibbonIdModelImportExportData);
            ribbon.InvalidateControl(RibbonIdDownloadMetadata);
            ribbon.InvalidateControl(RibbonIdDownloadData);
            ribbon.InvalidateControl(RibbonIdRequestStatus);
            ribbon.InvalidateControl(RibbonIdDBStats);
            ribbon.InvalidateControl(RibbonIdAuditLog);
            ribbon.InvalidateControl(RibbonIdDesignModelData);
            ribbon.InvalidateControl(RibbonIdAdminModelMetadata);
            ribbon.InvalidateControl(RibbonIdAdminModelMap);
            ribbon.InvalidateControl(RibbonIdAdminModelFormula);
            ribbon.InvalidateControl(RibbonIdAdminUser);
            ribbon.InvalidateControl(RibbonIdAdminTaskCancel);
            ribbon.InvalidateControl(RibbonIdAdminAccessToken);
            ribbon.InvalidateControl(RibbonIdAdminAccessTokenGenerateRemove);
            ribbon.InvalidateControl(RibbonIdAdminGroup);
            ribbon.InvalidateControl(RibbonIdAdminGroupAccess);
            ribbon.InvalidateControl(RibbonIdAdminUserGroup);
            ribbon.InvalidateControl(RibbonIdNavigationAccess);
            ribbon.InvalidateControl(RibbonIdReportManagementGroup);
            ribbon.InvalidateControl(RibbonIdReportManagement);
            ribbon.InvalidateControl(RibbonIdCPMSettings);            
            ribbon.InvalidateControl(RibbonIdCPMFormula);
            ribbon.InvalidateControl(RibbonIdTenantAdmin);
            ribbon.InvalidateControl(RibbonIdSupportUser);

            // below are buttons under the RibbonIdGroupMainTask group
            ribbon.InvalidateControl(RibbonIdScheduleManagement);
            // These ids are the buttons inside RibbonIdGroupMainTask. Invalidating the group above
            // does not reach them here, which is why each button is also listed.
            ribbon.InvalidateControl(RibbonIdSelectModel);
            ribbon.InvalidateControl(RibbonIdSelectReport);
            ribbon.InvalidateControl(RibbonIdDesignReportProperties);
            ribbon.InvalidateControl(RibbonIdDesignReportSeparator);
            ribbon.InvalidateControl(RibbonIdCreateFormattedReport);

            // Many Press ids have a ContextMenu twin, for example RibbonIdPressZoomin and
            // RibbonIdPressZoominContextMenu. The twins are separate ids, so each must be
            // invalidated on its own or the context menu entry falls out of step with the ribbon
            // button.
            ribbon.InvalidateControl(RibbonIdPressRefresh);
            ribbon.InvalidateControl(RibbonIdPressRefreshDropdown);
            ribbon.InvalidateControl(RibbonIdPressRefreshAll);
            ribbon.InvalidateControl(RibbonIdPressRefreshSplitDropdown);
            ribbon.InvalidateControl(RibbonIdPressPivot);
            ribbon.InvalidateControl(RibbonIdPressPivotPage);
            ribbon.InvalidateControl(RibbonIdPressPivotRow);
            ribbon.InvalidateControl(RibbonIdPressPivotColumn);
            ribbon.InvalidateControl(RibbonIdPressPivotDropdown);
            ribbon.InvalidateControl(RibbonIdPressPivotContextMenu);
            ribbon.InvalidateControl(RibbonIdPressKeepOnly);
            ribbon.InvalidateControl(RibbonIdPressKeepOnlyContextMenu);
            ribbon.InvalidateControl(RibbonIdPressRemoveOnly);
            ribbon.InvalidateControl(RibbonIdPressRemoveOnlyContextMenu);
            ribbon.InvalidateControl(RibbonIdPressDelete);
            ribbon.InvalidateControl(RibbonIdPressDeleteSetupItem);
            ribbon.InvalidateControl(RibbonIdPressDeleteDimensionHierarchy);
            ribbon.InvalidateControl(RibbonIdPressFilterOutDimension);
            ribbon.InvalidateControl(RibbonIdPressZoominSplit);
            ribbon.InvalidateControl(RibbonIdPressZoominSplitContextMenu);
            ribbon.InvalidateControl(RibbonIdPressZoominDefault);
            ribbon.InvalidateControl(RibbonIdPressZoominDefaultContextMenu);
            ribbon.InvalidateControl(RibbonIdPressZoomin);
            ribbon.InvalidateControl(RibbonIdPressZoominContextMenu);
            ribbon.InvalidateControl(RibbonIdPressZoomin2Leaf);
            ribbon.InvalidateControl(RibbonIdPressZoomin2LeafContextMenu);
            ribbon.InvalidateControl(RibbonIdPressZoominAll);
            ribbon.InvalidateControl(RibbonIdPressZoominAllContextMenu);
            ribbon.InvalidateControl(RibbonIdPressZoominDataLeaf);
            ribbon.InvalidateControl(RibbonIdPressZoominDataLeafContextMenu);
            ribbon.InvalidateControl(RibbonIdPressZoominOptions);
            ribbon.InvalidateControl(RibbonIdPressZoominOptionsContextMenu);
            ribbon.InvalidateControl(RibbonIdPressZoomout);
            ribbon.InvalidateControl(RibbonIdPressZoomoutContextMenu);
            ribbon.InvalidateControl(RibbonIdPressZoomoutOld);
            ribbon.InvalidateControl(RibbonIdPressZoomOutSplit);
            ribbon.InvalidateControl(RibbonIdPressZoomOutSplitContextMenu);
            ribbon.InvalidateControl(RibbonIdPressZoomOutDefault);
            ribbon.InvalidateControl(RibbonIdPressZoomOutDefaultContextMenu);
            ribbon.InvalidateControl(RibbonIdPressZoomoutRoot);
            ribbon.InvalidateControl(RibbonIdPressZoomoutRootContextMenu);
            // The Save split button is invalidated as a whole and also through its dropdown and
            // main part, since each part is its own id.
            ribbon.InvalidateControl(RibbonIdPressSave);
            ribbon.InvalidateControl(RibbonIdPressSaveSplitDropdown);
            ribbon.InvalidateControl(RibbonIdPressSaveSplitMain);
            ribbon.InvalidateControl(RibbonIdPressSaveAs);
            ribbon.InvalidateControl(RibbonIdPressRename);
            ribbon.InvalidateControl(RibbonIdPressRun);
            ribbon.InvalidateControl(RibbonIdPressLabelAsComments);
            ribbon.InvalidateControl(RibbonIdPressLabelAsCalculation);
            ribbon.InvalidateControl(RibbonIdPressLabelAsFormulas);
            ribbon.InvalidateControl(RibbonIdPressCreateModel);
            ribbon.InvalidateControl(RibbonIdPressDeleteModel);
            ribbon.InvalidateControl(RibbonIdPressCreateApp);
            ribbon.InvalidateControl(RibbonIdPressUpdateLicenses);
            ribbon.InvalidateControl(RibbonIdPressDeleteApp);
            ribbon.InvalidateControl(RibbonIdPressConfirmDeleteApp);
            ribbon.InvalidateControl(RibbonIdPressSaveApp);

            // The info message slots and the warning box are refreshed with the other controls, so
            // their labels and visibility are asked for again in the same pass.
            ribbon.InvalidateControl(RibbonIdInfoMsg1);
            ribbon.InvalidateControl(RibbonIdInfoMsg2);
            ribbon.InvalidateControl(RibbonIdInfoMsg3);
            ribbon.InvalidateControl(RibbonIdBoxInfoWarning);
            ribbon.InvalidateControl(RibbonIdInfoWarning);
            ribbon.InvalidateControl(RibbonIdPressInfoWarningMore);

            // separator just above the info popover and warnings
            ribbon.InvalidateControl(RibbonIdInfoWarningSeparator);
            // The selected-tenant display and the tenant dropdown are invalidated together, so
            // their callbacks are asked again in the same pass.
            ribbon.InvalidateControl(RibbonIdSelectedTenant);
            ribbon.InvalidateControl(RibbonIdTenantDropdown);

            // Separators are listed like buttons, so whatever callbacks they have are asked again
            // together with the controls around them.
            ribbon.InvalidateControl(RibbonIdCommonActionsSeparator);
            ribbon.InvalidateControl(RibbonIdSaveActionsSeparator);
            ribbon.InvalidateControl(RibbonIdVerionedHierarchyActionsSeparator);
            ribbon.InvalidateControl(RibbonIdDesignPropertiesSeparator);

            // EBR autorefresh has a menu, three choices (off, sheet, document) and a separator,
            // each invalidated on its own. If only some were listed, the choices could show an
            // out-of-date state inside a refreshed menu.
            ribbon.InvalidateControl(RibbonIdPressVariables);
            ribbon.InvalidateControl(RibbonIdPressMetadataManager);
            ribbon.InvalidateControl(RibbonIdPressEBRAutorefreshMenu);
            ribbon.InvalidateControl(RibbonIdPressEBRAutorefreshOff);
            ribbon.InvalidateControl(RibbonIdPressEBRAutorefreshSheet);
            ribbon.InvalidateControl(RibbonIdPressEBRAutorefreshDocument);
            ribbon.InvalidateControl(RibbonIdEBRAutorefreshSeparator);
            ribbon.InvalidateControl(RibbonIdPressFormulaReferences);
            ribbon.InvalidateControl(RibbonIdPressParameters);
            ribbon.InvalidateControl(RibbonIdPressScheduler);
            ribbon.InvalidateControl(RibbonIdPressAttributes);

            // These buttons are refreshed in the same pass as the rest, so their state is asked
            // for again whenever invalidateControls runs.
            ribbon.InvalidateControl(RibbonIdPressBreakback);
            ribbon.InvalidateControl(RibbonIdPressDrillThrough);
            ribbon.InvalidateControl(RibbonIdPressGoBack);
            ribbon.InvalidateControl(RibbonIdPressExportData);
            ribbon.InvalidateControl(RibbonIdPressImportData);

            // Source model controls and model import/export are invalidated alongside the design
            // tasks above.
            ribbon.InvalidateControl(RibbonIdSourceModelSetup);
            ribbon.InvalidateControl(RibbonIdSourceDataLoad);
            ribbon.InvalidateControl(RibbonIdSourceModelMap);
            ribbon.InvalidateControl(RibbonIdModelImportExport);

            // Ad hoc formatting has a split button, with separate dropdown and main ids, three
            // mode entries and an options menu with two option entries. All of these are
            // invalidated together so the mode choices and options are asked again in one pass.
            ribbon.InvalidateControl(RibbonIdAdhocFormattingSeparator);
            ribbon.InvalidateControl(RibbonIdPressAdhocFormattingSplitDropdown);
            ribbon.InvalidateControl(RibbonIdPressAdhocFormattingSplitMain);
            ribbon.InvalidateControl(RibbonIdPressAdhocFormattingDisabled);
            ribbon.InvalidateControl(RibbonIdPressAdhocFormattingStaticRefreshOnly);
            ribbon.InvalidateControl(RibbonIdPressAdhocFormattingDynamic);
            ribbon.InvalidateControl(RibbonIdPressAdhocFormattingOptionsMenu);
            ribbon.InvalidateControl(RibbonIdPressAdhocFormattingOptionFillOnZoomIn);
            ribbon.InvalidateControl(RibbonIdPressAdhocFormattingOptionClearHiddenFormats);

            // Dimension management buttons and their separator are refreshed together.
            ribbon.InvalidateControl(RibbonIdPressManageDimensions);
            ribbon.InvalidateControl(RibbonIdPressPublishDimensionHierarchy);
            ribbon.InvalidateControl(RibbonIdManageDimensionsSeparator);

            // Converting the report to Excel formulas sits outside the More Actions dropdown that
            // follows, while converting the workbook sits inside it.
            ribbon.InvalidateControl(RibbonIdPressConvertReport2ExcelFormulas);
            // More Actions Dropdown
            ribbon.InvalidateControl(RibbonIdPressMoreActionsDropdown);
            ribbon.InvalidateControl(RibbonIdPressConvertWorkbook2ExcelFormulas);
            ribbon.InvalidateControl(RibbonIdMoreActionsSeparator);

            ribbon.InvalidateControl(RibbonIdUpdateVariableSeparator);
            // The document upload dropdown and both of its entries are invalidated as separate
            // ids.
            ribbon.InvalidateControl(RibbonIdPressDocumentUploadDropdown);
            ribbon.InvalidateControl(RibbonIdPressDocumentUpload);
            ribbon.InvalidateControl(RibbonIdPressDocumentUploadAs);
            ribbon.InvalidateControl(RibbonIdPressModelLockUnlock);

            // The snapshot dropdown is refreshed with its three entries (email, persistent, file).
            ribbon.InvalidateControl(RibbonIdPressTakeSnapshotDropdown);
            ribbon.InvalidateControl(RibbonIdPressTakeSnapshotEmail);
            ribbon.InvalidateControl(RibbonIdPressTakeSnapshotPersistent);
            ribbon.InvalidateControl(RibbonIdPressTakeSnapshotFile);

            ribbon.InvalidateControl(RibbonIdPressSubVarsRun);

            //CTP
            ribbon.InvalidateControl(RibbonIdCTP);
            // Copy and paste formulas are refreshed right after the CTP control.
            ribbon.InvalidateControl(RibbonIdPressCopyFormulas);
            ribbon.InvalidateControl(RibbonIdPressPasteFormulas);

            // Repair EBR formulas and EQA migration each have a dropdown, a current-sheet entry
            // and an all-sheets entry, and all three ids are invalidated for each.
            ribbon.InvalidateControl(RibbonIdPressRepairEBRFormulasDropdown);
            ribbon.InvalidateControl(RibbonIdPressRepairEBRFormulas);
            ribbon.InvalidateControl(RibbonIdPressRepairEBRFormulasAllSheets);

            ribbon.InvalidateControl(RibbonIdPressEQAMigrationDropdown);
            ribbon.InvalidateControl(RibbonIdPressEQAMigration);
            ribbon.InvalidateControl(RibbonIdPressEQAMigrationAllSheets);

            ribbon.InvalidateControl(RibbonIdRefreshSeparator);
            ribbon.InvalidateControl(RibbonIdDrillThroughSeparator);

            // First set of ad hoc option ids: display, suppress rows, suppress columns, indent and
            // number format, each with its values, plus column width and the options dropdown.
            ribbon.InvalidateControl(RibbonIdAdhocOptionDisplay);
            ribbon.InvalidateControl(RibbonIdAdhocOptionDisplayCode);
            ribbon.InvalidateControl(RibbonIdAdhocOptionDisplayLabel);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressRows);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressRowsBlanks);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressRowsBoth);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressRowsNone);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressRowsZeros);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressCols);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressColsBlanks);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressColsBoth);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressColsNone);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressColsZeros);
            ribbon.InvalidateControl(RibbonIdAdhocOptionIndent);
            ribbon.InvalidateControl(RibbonIdAdhocOptionIndentOn);
            ribbon.InvalidateControl(RibbonIdAdhocOptionIndentOff);
            ribbon.InvalidateControl(RibbonIdAdhocOptionNumberFormat);
            ribbon.InvalidateControl(RibbonIdAdhocOptionNumberFormatCurrency);
            ribbon.InvalidateControl(RibbonIdAdhocOptionNumberFormatNumeric);
            ribbon.InvalidateControl(RibbonIdAdhocOptionNumberFormatPercentage);
            ribbon.InvalidateControl(RibbonIdAdhocOptionColumnWidth);
            ribbon.InvalidateControl(RibbonIdAdhocOptionsDropdownMenu);

            // Second set of the same ad hoc options, as Menu and Toggle ids. An option added to
            // one set that also has a form in the other needs a line in both lists.
            ribbon.InvalidateControl(RibbonIdAdhocOptionDisplayMenu);
            ribbon.InvalidateControl(RibbonIdAdhocOptionDisplayCodeToggle);
            ribbon.InvalidateControl(RibbonIdAdhocOptionDisplayLabelToggle);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressRowsMenu);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressRowsBlanksToggle);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressRowsBothToggle);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressRowsNoneToggle);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressRowsZerosToggle);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressColsMenu);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressColsBlanksToggle);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressColsBothToggle);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressColsNoneToggle);
            ribbon.InvalidateControl(RibbonIdAdhocOptionSuppressColsZerosToggle);
            ribbon.InvalidateControl(RibbonIdAdhocOptionIndentMenu);
            ribbon.InvalidateControl(RibbonIdAdhocOptionIndentOnToggle);
            ribbon.InvalidateControl(RibbonIdAdhocOptionIndentOffToggle);
            ribbon.InvalidateControl(RibbonIdAdhocOptionNumberFormatMenu);
            ribbon.InvalidateControl(RibbonIdAdhocOptionNumberFormatCurrencyToggle);
            ribbon.InvalidateControl(RibbonIdAdhocOptionNumberFormatNumericToggle);
            ribbon.InvalidateControl(RibbonIdAdhocOptionNumberFormatPercentageToggle);
            ribbon.InvalidateControl(RibbonIdAdhocOptionShowAlwaysToggle);

            // Subtask, selection and action groups, along with several dropdowns and in-cell
            // dropdown controls, are refreshed near the end of the pass. The in-cell dropdown
            // enable and disable entries cover workbook, worksheet and selection scope, six ids in
            // all.
            ribbon.InvalidateControl(RibbonIdGroupSubTask);
            ribbon.InvalidateControl(RibbonIdGroupSelection);
            ribbon.InvalidateControl(RibbonIdGroupAction);
            ribbon.InvalidateControl(RibbonIdInfoSeparator1);
            ribbon.InvalidateControl(RibbonIdRepositoryCustomDropdown);
            ribbon.InvalidateControl(RibbonIdComprehensiveZoomInDropdown);
            ribbon.InvalidateControl(RibbonIdComprehensiveZoomOutDropdown);
            ribbon.InvalidateControl(RibbonIdPressCommentSetting);
            ribbon.InvalidateControl(RibbonIdPressUpdateVariable);
            ribbon.InvalidateControl(RibbonIdPressInCellDropDownGroup);
            ribbon.InvalidateControl(RibbonIdPressInCellDropDownBox);
            ribbon.InvalidateControl(RibbonIdPressEnableInCellDropDownDataCellWorkbook);
            ribbon.InvalidateControl(RibbonIdPressEnableInCellDropDownDataCellWorksheet);
            ribbon.InvalidateControl(RibbonIdPressEnableInCellDropDownDataCellSelection);
            ribbon.InvalidateControl(RibbonIdPressDisableInCellDropDownDataCellWorkbook);
            ribbon.InvalidateControl(RibbonIdPressDisableInCellDropDownDataCellWorksheet);
            ribbon.InvalidateControl(RibbonIdPressDisableInCellDropDownDataCellSelection);

            // The comment filters (assignments, all, unassigned) and the highlight colour control
            // are the last ids listed before the signals controls.
            ribbon.InvalidateControl(RibbonIdPressAssignmentsFilter);
            ribbon.InvalidateControl(RibbonIdPressAllFilter);
            ribbon.InvalidateControl(RibbonIdPressUnassignedFilter);
            ribbon.InvalidateControl(RibbonIdPressManageCommentsHighlightColour);

            // This is the only call to InvalidateSignalsControl in this class. It runs after both
            // guards above have passed, so the signals controls are refreshed only when the rest
            // of the ribbon is.
            InvalidateSignalsControl();
        }

        /// <summary>
        /// Invalidates the signals controls on the ribbon and their context-menu twins. It has no
        /// suppression check or null check of its own and relies on invalidateControls for both.
        /// Calling it from anywhere else would need the same checks first, or a null ribbon would
        /// throw.
        /// </summary>
        private static void InvalidateSignalsControl()
        {
            // These eight ribbon-side ids are the menu, the two signal actions, hide, resolve,
            // signal context and two separators.
            ribbon.InvalidateControl(RibbonIdPressPredictSignalsMenu);
            ribbon.InvalidateControl(RibbonIdPressSignalForAllLines);
            ribbon.InvalidateControl(RibbonIdPressSignalsForSelectedLines);
            ribbon.InvalidateControl(RibbonIdPressHideSignals);
            ribbon.InvalidateControl(RibbonIdPressResolveSignals);
            ribbon.InvalidateControl(RibbonIdPressSignalContext);
            ribbon.InvalidateControl(RibbonIdPressHideSignalsSeparator);
            ribbon.InvalidateControl(RibbonIdPressResolveSignalsSeparator);
            // The context predict-signals id comes first, then eight context ids that match the
            // ribbon ids above one for one. A new signals control on the ribbon normally needs its
            // context twin added here as well.
            ribbon.InvalidateControl(RibbonIdContextPredictSignals);
            ribbon.InvalidateControl(RibbonIdContextPressPredictSignalsMenu);
            ribbon.InvalidateControl(RibbonIdContextPressSignalForAllLines);
            ribbon.InvalidateControl(RibbonIdContextPressSignalsForSelectedLines);
            ribbon.InvalidateControl(RibbonIdContextPressHideSignals);
            ribbon.InvalidateControl(RibbonIdContextPressResolveSignals);
            ribbon.InvalidateControl(RibbonIdContextPressSignalContext);
            ribbon.InvalidateControl(RibbonIdContextPressHideSignalsSeparator);
            ribbon.InvalidateControl(RibbonIdContextPressResolveSignalsSeparator);
            // The go-to-source signal context control has no context-menu twin in this list and is
            // invalidated once.
            ribbon.InvalidateControl(RibbonIdPressGoToSourceSignalContext);
        }

        /// <summary>
        /// Image callback that takes the Office control handed in by the ribbon. Only its Id is
        /// used to look up the bitmap.
        /// </summary>
        public Bitmap getImage(IRibbonControl control)
        {
            try
            {
                // Whatever getImageEx returns, including null, is passed straight back to the
                // caller.
                return getImageEx(control.Id);
            }
            catch (Exception ex)
            {
                // The exception is shown to the user and then swallowed, so nothing thrown by
                // getImageEx propagates out of this callback.
                UserNotification.ShowMessage(ex, null, false);
            }
            // Reached only when getImageEx threw, because the try block otherwise returns. The
            // control then gets a null bitmap.
            return null;


        }
    }
}
