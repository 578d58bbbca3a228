/*
 * Decides whether a ribbon control should be visible, based on shared global state: server
 * connection, the active workbook, the current submenu selection, the current model, view and
 * report, the user's role, feature switches and the content type of the active sheet. A guard
 * first hides every control when the add-in is disconnected or no workbook is active. A few flags
 * are then derived once and shared by many cases. A switch on the control id picks the rule, and
 * ids it does not list stay hidden. Dropdown cases call the method again for their child ids, so a
 * dropdown shows exactly when one of its children would.
 */
using Microsoft.Office.Core;
using ZenroRa.RangeProcessor;
using ZenroRa.UiApi;
using NorvoNor;
using NorvoNor.UI.Substitution_Variables.Run;
using NeonGlobals = ZenroRa.NeonGlobals;

namespace ZenroRa
{
	public partial class Ribbon : IRibbonExtensibility
	{
		/// <summary>
		/// Get whether the specified control should be visible at this time
		/// Note: disabled controls can remain visible - but those that are invisible cannot be set as
		/// 	enabled without setting them to visible
		/// </summary>
		public bool GetButtonVisibleEx(string controlId)
		{
			// Default result: any control id that no case below matches, and any case whose
			// condition fails, reports hidden.
			bool bVisible = false;
			// Checked before the switch, so it also hides controls that a case would otherwise
			// show without a condition, such as the signal and adhoc formatting items.
			if (ServerConnectivity.IsConnected() == false || IsActiveWorkbookNull())
			{
				return false;
			}

			// A view is "soft valid" when at least one model and one view are loaded and a current
			// view exists; the current report is not part of this test.
			bool bIsModelCellsetSoftValid = ((NeonGlobals.currentModels != null &&
					NeonGlobals.currentModels.Count > 0 &&
					NeonGlobals.currentViews != null &&
					NeonGlobals.currentViews.Count > 0 &&
					NeonGlobals.currentView.NotNull()));

			// Short-circuit order matters: IsEsmView is only reached after the soft-valid test,
			// which includes the non-null check on currentView. These two flags split soft-valid
			// views by ESM-ness, so at most one is true, and their OR equals
			// bIsModelCellsetSoftValid.
			bool bControlMainActionEnabled = bIsModelCellsetSoftValid == true && !NeonGlobals.currentView.IsEsmView();
			bool bControlMainActionEnabledNoReportReload = bIsModelCellsetSoftValid == true &&
				NeonGlobals.currentView.IsEsmView() == true;

			// A formatted report counts here only when it exists and is not a select report;
			// several run-report cases add this to the submenu test.
			bool bIsFormattedReport = NeonGlobals.currentReport.NotNull() && NeonGlobals.currentReport.IsSelect()==false;

			// Zoom, pivot and keep/remove actions: available when the Adhoc View is active
			bool bIsZoomContextActive = ((NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView ||
				(NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView &&
				 NeonGlobals.bViewDesignPropertiesMode == false)));

			// Read once up front and reused by the convert, snapshot, copy-formulas and signals
			// cases.
			Worksheet2ContentBinding.WorksheetContentTypes neonSheetType = GetNeonSheetContentType();
			switch (controlId)
			{
				// Written as an empty "then" branch with the result in "else", so refresh is
				// visible only when the whole condition is false. That happens when the submenu is
				// the Adhoc design tab outside properties mode, or is one of the listed design,
				// admin, source or drill-through submenus. Example: RunAdhocView matches none of
				// these, so the condition is true and the button stays hidden. In properties mode
				// the Adhoc design tab makes the first clause true and is not in the list, so
				// refresh is hidden there too.
				case RibbonIdPressRefresh:
				{
					if ((NeonGlobals.currentSubMenuSelection != RibbonIdDesignAdhocView || NeonGlobals.bViewDesignPropertiesMode) &&
							NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelSetup &&
							NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelMap &&
							NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelDimension &&
							NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelAttribute &&
							NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelFormula &&
							NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelScope &&
							NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelCalculation &&
							NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelValidation &&
							NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelPermission &&
							NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelLookup &&
							NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelVariables &&
							NeonGlobals.currentSubMenuSelection != RibbonIdDesignVariables &&
							NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelLocking &&
							NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelData &&
							NeonGlobals.currentSubMenuSelection != RibbonIdModelImportExportData &&
							NeonGlobals.currentSubMenuSelection != RibbonIdAdminModelMetadata &&
							NeonGlobals.currentSubMenuSelection != RibbonIdAdminModelMap &&
							NeonGlobals.currentSubMenuSelection != RibbonIdAdminModelFormula &&
							NeonGlobals.currentSubMenuSelection != RibbonIdAdminUser &&
							NeonGlobals.currentSubMenuSelection != RibbonIdAdminTaskCancel &&
							NeonGlobals.currentSubMenuSelection != RibbonIdAdminAccessToken &&
							NeonGlobals.currentSubMenuSelection != RibbonIdAdminAccessTokenGenerateRemove &&
							NeonGlobals.currentSubMenuSelection != RibbonIdAdminGroup &&
							NeonGlobals.currentSubMenuSelection != RibbonIdAdminGroupAccess &&
							NeonGlobals.currentSubMenuSelection != RibbonIdAdminUserGroup &&
							NeonGlobals.currentSubMenuSelection != RibbonIdNavigationAccess &&
							NeonGlobals.currentSubMenuSelection != RibbonIdReportManagement &&
							NeonGlobals.currentSubMenuSelection != RibbonIdCPMSettings &&
							NeonGlobals.currentSubMenuSelection != RibbonIdCPMFormula &&
							NeonGlobals.currentSubMenuSelection != RibbonIdTenantAdmin &&
							NeonGlobals.currentSubMenuSelection != RibbonIdScheduleManagement &&
							NeonGlobals.currentSubMenuSelection != RibbonIdRequestStatus &&
							NeonGlobals.currentSubMenuSelection != RibbonIdDBStats &&
							NeonGlobals.currentSubMenuSelection != RibbonIdAuditLog &&
							NeonGlobals.currentSubMenuSelection != RibbonIdSourceDataLoad && // source tab
							NeonGlobals.currentSubMenuSelection != RibbonIdSourceModelMap &&
							NeonGlobals.currentSubMenuSelection != RibbonIdSourceModelSetup &&
							NeonGlobals.currentSubMenuSelection != RibbonIdRunAdhocDrillThrough)
					{
					}
					else
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressRefreshAll:
				case RibbonIdPressRefreshSplitDropdown:
				{
					// Visible for a valid formatted report being run, for the running Adhoc view,
					// or whenever Excel formulas mode is on, whatever the submenu.
					if (((NeonGlobals.currentSubMenuSelection == RibbonIdRunFormattedReport && bIsFormattedReport)
							|| NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView
							|| IsNeonExcelFormulasMode()))
					{
						bVisible = true;
					}

					break;
				}
				case RibbonIdPressZoominSplit:
				case RibbonIdPressZoominSplitContextMenu:
				{
					// Empty "then" branch again: visible only in the zoom context on a non-ESM
					// soft-valid view.
					if (!(bIsZoomContextActive && bControlMainActionEnabled))
					{
					}
					else
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressZoominOptions:
				case RibbonIdPressZoominOptionsContextMenu:
				{
					// Depends only on the zoom-options switch, not on the zoom context, once the
					// initial guard has passed.
					bVisible = NeonGlobals.IsEnableZoomOptions();
					break;
				}
				case RibbonIdPressZoomoutOld:
				{
					// The old zoom-out button and the split zoom-out below use opposite tests of
					// IsEnableZoomOptions. In the zoom context exactly one of them is shown: the
					// old button when options are off, the split when they are on.
					if (!(bIsZoomContextActive && bControlMainActionEnabled) || NeonGlobals.IsEnableZoomOptions())
					{
					}
					else
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressZoomOutSplit:
				case RibbonIdPressZoomOutSplitContextMenu:
				{
					// Needs the same zoom context and main-action state as zoom in, plus zoom
					// options switched on.
					if (!(bIsZoomContextActive && bControlMainActionEnabled) || !NeonGlobals.IsEnableZoomOptions())
					{
					}
					else
					{
						bVisible = true;
					}
					break;
				}
				// Every pivot entry point, on the ribbon or in the context menu, shares the
				// zoom-in rule.
				case RibbonIdPressPivotDropdown:
				case RibbonIdPressPivot:
				case RibbonIdPressPivotPage:
				case RibbonIdPressPivotRow:
				case RibbonIdPressPivotColumn:
				case RibbonIdPressPivotContextMenu:
				{
					// Visible only in the zoom context with a non-ESM soft-valid view.
					if (!(bIsZoomContextActive && bControlMainActionEnabled))
					{
					}
					else
					{
						bVisible = true;
					}
					break;
				}
				// Keep-only and remove-only below use the same zoom-context rule as pivot.
				case RibbonIdPressKeepOnly:
				case RibbonIdPressKeepOnlyContextMenu:
				{
					if (!(bIsZoomContextActive && bControlMainActionEnabled))
					{
					}
					else
					{
						bVisible = true;
					}
					break;
				} 
				// Same test as keep-only, so the two actions appear and disappear together.
				case RibbonIdPressRemoveOnly:
				case RibbonIdPressRemoveOnlyContextMenu:
				{
					if (!(bIsZoomContextActive && bControlMainActionEnabled))
					{
					}
					else
					{
						bVisible = true;
					}
					break;
				}
				// Any other submenu leaves the delete button hidden.
				case RibbonIdPressDelete:
				{
					// if Adhoc View is active then show the button as it is easy to switch to the Design tab
					if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView)
					{
						bVisible = true;
						break;
					}
					// if Formatting tab is active, show button if Report is valid (and not closed)
					if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport)
					{
						// A new report is not yet saved, so there is nothing on the server to
						// delete.
						if (NeonGlobals.currentReport.IsNull() == false && NeonGlobals.currentReport.IsNew() == false)
						{
							bVisible = true;
						}
					}

					break;
				}
				case RibbonIdPressDeleteSetupItem:
				{
					// Visible when the submenu is one of those listed, shown through the empty
					// "then" branch. For the access-token generate/remove submenu, the grouped
					// clause is false only when removal is also available, so there the button
					// needs both conditions.
					if (NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelSetup && NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelSetup && NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelAttribute && NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelMap && NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelFormula && NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelScope && NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelCalculation && NeonGlobals.currentSubMenuSelection != RibbonIdDesignModelLookup &&
						NeonGlobals.currentSubMenuSelection != RibbonIdModelImportExportData && NeonGlobals.currentSubMenuSelection != RibbonIdSourceModelMap && ((NeonGlobals.currentSubMenuSelection != RibbonIdAdminAccessTokenGenerateRemove) || !IsAdminAccessTokenRemoveAvailable()) && NeonGlobals.currentSubMenuSelection != RibbonIdSupportUser && NeonGlobals.currentSubMenuSelection != RibbonIdScheduleManagement && NeonGlobals.currentSubMenuSelection != RibbonIdReportManagement && NeonGlobals.currentSubMenuSelection != RibbonIdSourceModelSetup)
					{
					}
					else
					{
						bVisible = true;
					}
					break;
				}
				// Filtering out a dimension is offered only in the Adhoc modeling submenu.
				case RibbonIdPressFilterOutDimension:
				{
					if (NeonGlobals.currentSubMenuSelection != RibbonIdRunAdhocModeling)
					{
					}
					else
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressSave:
				{
					// Collects the submenu-based permission first; the Excel formulas path and the
					// final disabled check are applied afterwards for both.
					bool bSaveAllowed = false;
					// On the running Adhoc view either flag is enough, so ESM views can be saved
					// too, unlike most Adhoc actions. The access-token submenu counts only when
					// generation is available.
					if ((NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView &&
							(bControlMainActionEnabled || bControlMainActionEnabledNoReportReload))
							||
							(NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocModeling ||
							NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocFormula ||
							NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelSetup ||
							NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelMap ||
							NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelFormula ||
							NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelScope ||
							NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelCalculation ||
							NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelPermission ||
							NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelLookup ||
							NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelVariables ||
							NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelLocking ||
							NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelDimension ||
							NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelAttribute ||
							NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelData ||
							NeonGlobals.currentSubMenuSelection == RibbonIdModelImportExportData ||
							NeonGlobals.currentSubMenuSelection == RibbonIdAdminModelMetadata ||
							NeonGlobals.currentSubMenuSelection == RibbonIdAdminModelMap ||
							NeonGlobals.currentSubMenuSelection == RibbonIdAdminModelFormula ||
							NeonGlobals.currentSubMenuSelection == RibbonIdAdminUser ||
							NeonGlobals.currentSubMenuSelection == RibbonIdAdminTaskCancel ||
							NeonGlobals.currentSubMenuSelection == RibbonIdSupportUser ||
							NeonGlobals.currentSubMenuSelection == RibbonIdScheduleManagement ||
							NeonGlobals.currentSubMenuSelection == RibbonIdAdminAccessToken ||
							((NeonGlobals.currentSubMenuSelection == RibbonIdAdminAccessTokenGenerateRemove) && IsAdminAccessTokenGenerateAvailable()) ||
							NeonGlobals.currentSubMenuSelection == RibbonIdAdminGroup ||
							NeonGlobals.currentSubMenuSelection == RibbonIdAdminGroupAccess ||
							NeonGlobals.currentSubMenuSelection == RibbonIdAdminUserGroup ||
							NeonGlobals.currentSubMenuSelection == RibbonIdNavigationAccess ||
							NeonGlobals.currentSubMenuSelection == RibbonIdReportManagement ||
							NeonGlobals.currentSubMenuSelection == RibbonIdCPMSettings ||
							NeonGlobals.currentSubMenuSelection == RibbonIdSourceModelMap ||
							NeonGlobals.currentSubMenuSelection == RibbonIdSourceModelSetup ||
							NeonGlobals.currentSubMenuSelection == RibbonIdDesignVariables))
					{
						bSaveAllowed = true;
					}
					else if (NeonGlobals.currentSubMenuSelection == RibbonIdRunFormattedReport &&
							bIsFormattedReport && IsValidExcelSession4SaveWithoutRefresh())
					{
						// A snapshot report is never saveable here, even inside a valid session.
						bSaveAllowed = !NeonGlobals.currentReport.IsSnapshot();
					}

					// A sheet holding Neon Excel formulas can be saved when formula-based save is
					// enabled, even if no submenu rule allowed it.
					if (bSaveAllowed ||
							(IsNeonExcelFormulasMode() && NeonGlobals.IsExcelFormulaBasedSaveEnabled() && RangeProcessorExcel.IsExcelNeonFormulasPresentInSheet(NeonGlobals.excelApplication.ActiveSheet)))
					{
						// Applied last, so a data-save lock overrides every path above; it is only
						// queried when the button would otherwise show.
						if (IsSaveDataDisabled())
						{
							return false;
						}

						bVisible = true;
					}
					break;
				}
				case RibbonIdPressSaveSplitDropdown:
				{
					// Shown in the design tabs even for a new, unsaved view or report; Save As
					// below is stricter.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdSourceDataLoad || NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView ||
						NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport)
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressSaveAs:
				{
					// Save As in the design tabs needs an existing, already-saved view or report;
					// source data load needs neither.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdSourceDataLoad || (NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView &&
							NeonGlobals.currentView.IsNull() == false && NeonGlobals.currentView.IsNew() == false) || (NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport &&
							NeonGlobals.currentReport.IsNull() == false && NeonGlobals.currentReport.IsNew() == false))
					{
						bVisible = true;
					}

					break;
				}
				case RibbonIdPressRename:
				{
					// No condition shows rename; it is always hidden.
					bVisible = false;
					break;
				}
				case RibbonIdPressRun:
				{
					// Run applies to calculations and to the metadata and data download submenus.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelCalculation ||
							NeonGlobals.currentSubMenuSelection == RibbonIdDownloadMetadata ||
							NeonGlobals.currentSubMenuSelection == RibbonIdDownloadData)
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressLabelAsComments:
				{
					// only designers and admin.
					// Also check that designers have rights to design formatted reports.
					if (((NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView && bControlMainActionEnabled) &&
							((NeonGlobals.userRole == "Designer" && CheckTaskAccess(RibbonIdDesignFormattedReport)) || NeonGlobals.userRole == "Admin")))
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressLabelAsCalculation:
				{
					// Visible for a valid formatted report being run, or for the running Adhoc
					// view with any soft-valid view, ESM included. The disabled check is asked
					// only once one of these holds, and it overrides both.
					if (!(NeonGlobals.currentSubMenuSelection == RibbonIdRunFormattedReport &&
							bIsFormattedReport) &&
							!(NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView &&
							bIsModelCellsetSoftValid))
					{
					}
					else
					{
						if (IsOpenAttachedCalculationDisabled())
						{
							return false;
						}

						bVisible = true;
					}
					break;
				}
				case RibbonIdPressLabelAsFormulas:
				{
					// Needs the running non-ESM Adhoc view and formula-based reporting at the
					// Design access level; any other access level hides it.
					if ((NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView &&
							bControlMainActionEnabled)
							&& NorvoNor.NeonGlobals.IsExcelFormulaBasedReportingEnabled() == NorvoNor.NeonGlobals.EBRAccess.Design)
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressCreateModel:
				{
					// Creating a model from the source setup submenu is offered only while
					// newEsmEnabled is false; the design setup submenu does not depend on it.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelSetup &&
							(NeonGlobals.userRole == "Admin" || NeonGlobals.userRole == "Designer"))
					{
						bVisible = true;
					}
					else if (NorvoNor.NeonGlobals.newEsmEnabled == false &&
							NeonGlobals.currentSubMenuSelection == RibbonIdSourceModelSetup &&
							(NeonGlobals.userRole == "Admin" || NeonGlobals.userRole == "Designer")
							)
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressDeleteModel:
				{
					// Deletion is allowed from both setup submenus and does not check
					// newEsmEnabled, unlike create.
					if ((NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelSetup ||
							NeonGlobals.currentSubMenuSelection == RibbonIdSourceModelSetup) &&
							(NeonGlobals.userRole == "Admin" || NeonGlobals.userRole == "Designer"))
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressCreateApp:
				{
					// The tenant-admin app buttons form a step sequence driven by
					// lastActionSelection, which other code stores. After a Refresh, Create and
					// Delete are shown; pressing Create hides both and makes Save App visible. `a
					// == b == true` parses as `(a == b) == true`.
					if (NeonGlobals.userTenantAdmin && NeonGlobals.currentSubMenuSelection == RibbonIdTenantAdmin == true && NeonGlobals.lastActionSelection == RibbonIdPressRefresh)
						bVisible = true;
					break;
				}
				case RibbonIdPressSaveApp:
				{
					// Stays visible while Save App is itself the last action, so it is still there
					// after a save.
					if (NeonGlobals.userTenantAdmin && NeonGlobals.currentSubMenuSelection == RibbonIdTenantAdmin == true &&
						(NeonGlobals.lastActionSelection == controlId || NeonGlobals.lastActionSelection == RibbonIdPressCreateApp))
						bVisible = true;
					break;
				}
				case RibbonIdPressUpdateLicenses:
				{
					// Shown right after a Refresh and again after itself, like Save App.
					if (NeonGlobals.userTenantAdmin && NeonGlobals.currentSubMenuSelection == RibbonIdTenantAdmin == true &&
						(NeonGlobals.lastActionSelection == controlId || NeonGlobals.lastActionSelection == RibbonIdPressRefresh))
						bVisible = true;
					break;
				}
				case RibbonIdPressDeleteApp:
				{
					// Same condition as Create App: tenant admin on the tenant-admin submenu right
					// after a Refresh.
					if (NeonGlobals.userTenantAdmin && NeonGlobals.currentSubMenuSelection == RibbonIdTenantAdmin == true && NeonGlobals.lastActionSelection == RibbonIdPressRefresh)
						bVisible = true;
					break;
				}
				case RibbonIdPressUpdateVariable:
				{
					// Visible in the variables design submenu unless the UI state marks the "/"
					// key as disabled.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignVariables == true)
						bVisible = !UiState.IsDisabled("/");

					break;
				}
				case RibbonIdPressConfirmDeleteApp:
				{
					// Confirmation appears only right after Delete App or after itself, so
					// deletion takes two presses.
					if (NeonGlobals.userTenantAdmin && NeonGlobals.currentSubMenuSelection == RibbonIdTenantAdmin == true &&
						(NeonGlobals.lastActionSelection == controlId || NeonGlobals.lastActionSelection == RibbonIdPressDeleteApp))
						bVisible = true;
					break;
				}
				case RibbonIdCreateFormattedReport:
				{
					// Requires a saved formatted report in the design tab, the same test used for
					// Delete and Save As.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport &&
							NeonGlobals.currentReport.IsNull() == false && NeonGlobals.currentReport.IsNew() == false)
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdCommonActionsSeparator:
				case RibbonIdDesignPropertiesSeparator:
				case RibbonIdSaveActionsSeparator:
				case RibbonIdRefreshSeparator:
				case RibbonIdDrillThroughSeparator:
				case RibbonIdMoreActionsSeparator:
				case RibbonIdEBRAutorefreshSeparator:
				case RibbonIdAdhocFormattingSeparator:
				case RibbonIdManageDimensionsSeparator:
				case RibbonIdUpdateVariableSeparator:
				case RibbonIdVerionedHierarchyActionsSeparator:
				case RibbonIdPressHideSignalsSeparator:
				case RibbonIdPressResolveSignalsSeparator:
					// All separators share one helper, keyed by their own id.
					bVisible = this.IsActionsSeparatorControlVisible(controlId);
					break;

				case RibbonIdDesignReportProperties:
				{
					// Report properties are offered in both design tabs, with or without a current
					// report or view.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport ||
							NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView)
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressAttributes:
				{
					// only show attributes button if design other report properties
					if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport &&
							NeonGlobals.bReportDesignPropertiesMode == false)
					{
						bVisible = true;
					}
					break;
				}
				// && binds tighter than ||, so the first three tests group together: a formatted
				// report that is not new, default, select or snapshot. The other two alternatives
				// are the running non-ESM Adhoc view and the calculation submenu.
				case RibbonIdPressBreakback:
				{
					// breakback is visible if running 
					if ((NeonGlobals.currentSubMenuSelection == RibbonIdRunFormattedReport && !NeonGlobals.currentReport.IsNewDefaultOrSelect() && !NeonGlobals.currentReport.IsSnapshot() || // in formatted report but is valid
							(NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView && bControlMainActionEnabled) ||
							NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelCalculation)
						)
					{
						// could be disabled
						if (UiState.IsDisabled("breakback"))
						{
							// An explicit "breakback" disable in the UI state overrides all three
							// contexts.
							return false;
						}
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressVariables:
				{
					// Precedence gives A || (B && !(C && !D)). In Excel formulas mode the button
					// hides only when updates are disabled and the active sheet also has no Neon
					// formulas. Example: updates disabled with formulas present gives !(true &&
					// false), which is true, so it is visible.
					if ((NeonGlobals.currentSubMenuSelection == RibbonIdDesignFormattedReport &&
							NeonGlobals.bReportDesignPropertiesMode == false) || IsNeonExcelFormulasMode() && !(NeonFormulaManager.IsUpdateDisabled() && !RangeProcessorExcel.IsExcelNeonFormulasPresentInSheet(NeonGlobals.excelApplication.ActiveSheet)))
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressMetadataManager:
				{
					// Same test as the formatted-report branch of Refresh All.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdRunFormattedReport && bIsFormattedReport)
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressEBRAutorefreshMenu:
				case RibbonIdPressEBRAutorefreshOff:
				case RibbonIdPressEBRAutorefreshSheet:
				case RibbonIdPressEBRAutorefreshDocument:
				{
					// Autorefresh choices need formulas mode and at least one Neon formula on the
					// active sheet.
					if (IsNeonExcelFormulasMode() && RangeProcessorExcel.IsExcelNeonFormulasPresentInSheet(NeonGlobals.excelApplication.ActiveSheet))
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressParameters:
				{
					// calculations replace variables with parameters.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelCalculation)
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressScheduler:
				{
					// Shown in the calculation submenu and in schedule management.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelCalculation ||
						NeonGlobals.currentSubMenuSelection == RibbonIdScheduleManagement)
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressFormulaReferences:
				{
					// Only the model formula submenu shows this.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelFormula)
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressDrillThrough:
				{
					if ((NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView &&
							bControlMainActionEnabled == true) ||
							(NeonGlobals.currentSubMenuSelection == RibbonIdRunFormattedReport
							&& bIsFormattedReport && !NeonGlobals.currentReport.IsSnapshot()))
					{
						// The disabled check applies only to the Adhoc and report paths. On a
						// signal-context sheet the else-branch shows the button without it.
						if (IsDrillThroughDisabled())
						{
							return false;
						}
						bVisible = true;
					}
					else if (GetNeonSheetId() == NeonSheetIDs.SheetIdPredictSignalContext)
					{
						bVisible = true;
					}
					
					break;
				}
				case RibbonIdPressGoBack:
				{
					// Shown only while a drill-through result is the current submenu.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocDrillThrough)
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdPressExportData:
				case RibbonIdPressImportData:
				{
					// Export and import share one rule and appear together.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdModelImportExportData)
					{
						bVisible = true;
					}
					break;
				}
				// Ad hoc formatting

				case RibbonIdPressAdhocFormattingSplitMain:
				{
					// Visible in the Adhoc context, unless adhoc formatting retention is disabled.
					if (!(bIsZoomContextActive && bControlMainActionEnabled) ||
							(
							!NeonGlobals.IsAdhocFormattingRetentionEnabled() &&
							(AdhocFormatting.GetRetentionMode() == AdhocFormatting.RetentionModes.Disabled)))
					{
						break;
					}
					bVisible = true;
					break;
				}

				case RibbonIdPressAdhocFormattingDisabled:
				case RibbonIdPressAdhocFormattingStaticRefreshOnly:
				case RibbonIdPressAdhocFormattingDynamic:
				case RibbonIdPressAdhocFormattingOptionsMenu:
				{
					// Once the initial guard passes, these entries have no further condition of
					// their own.
					bVisible = true;
					break;
				}

				case RibbonIdPressAdhocFormattingOptionFillOnZoomIn:
				{
					// Fill-on-zoom-in is offered only while retention runs in Dynamic mode.
					if (AdhocFormatting.GetRetentionMode() != AdhocFormatting.RetentionModes.Dynamic)
					{
						break;
					}
					bVisible = true;
					break;
				}
				case RibbonIdPressAdhocFormattingOptionClearHiddenFormats:
				{
					// Same Dynamic-mode rule as fill-on-zoom-in.
					if (AdhocFormatting.GetRetentionMode() != AdhocFormatting.RetentionModes.Dynamic)
					{
						break;
					}
					bVisible = true;
					break;
				}
				case RibbonIdPressManageDimensions:
					// Dimension management belongs to the model setup submenu.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelSetup)
					{
						bVisible = true;
					}
					break;
				case RibbonIdPressDeleteDimensionHierarchy:
				case RibbonIdPressPublishDimensionHierarchy:
					// Needs the versioned-hierarchy switch and the model setup submenu.
					if (NeonGlobals.IsVersionedHierarchyManagementEnabled()
					    && NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelSetup)
					{
						bVisible = true;
					}
					break;
				case RibbonIdPressModelLockUnlock:
					// Needs the model setup submenu and a model that IsModelLockable accepts.
					if (NeonGlobals.currentSubMenuSelection == RibbonIdDesignModelSetup && IsModelLockable())
					{
						bVisible = true;
					}
					break;
				case RibbonIdPressMoreActionsDropdown:
					// Each child is checked through a full recursive call, so the connectivity
					// guard and derived flags are recomputed. The || chain stops at the first
					// visible child. Two children are dropdowns themselves, so this recursion goes
					// two levels deep, and a change to any child's rule changes this dropdown too.
					if (this.GetButtonVisibleEx(RibbonIdPressConvertWorkbook2ExcelFormulas) ||
						this.GetButtonVisibleEx(RibbonIdPressConvertReport2ExcelFormulas) ||
						this.GetButtonVisibleEx(RibbonIdPressLabelAsCalculation) ||
						this.GetButtonVisibleEx(RibbonIdPressLabelAsComments) ||
						this.GetButtonVisibleEx(RibbonIdPressLabelAsFormulas) ||
						this.GetButtonVisibleEx(RibbonIdPressCopyFormulas) ||
						this.GetButtonVisibleEx(RibbonIdPressPasteFormulas) ||
						this.GetButtonVisibleEx(RibbonIdPressRepairEBRFormulasDropdown) ||
						this.GetButtonVisibleEx(RibbonIdPressEQAMigrationDropdown) ||
						this.GetButtonVisibleEx(RibbonIdAdhocOptionsDropdownMenu) ||
						this.GetButtonVisibleEx(RibbonIdPressTakeSnapshotFile) ||
						this.GetButtonVisibleEx(RibbonIdPressCommentSetting)
						)
					{
						bVisible = true;
					}
					else
					{
						bVisible = false;
					}
					break;
				case RibbonIdPressRepairEBRFormulasDropdown:
					// The repair dropdown is visible exactly when the single-sheet or all-sheets
					// repair is.
					if (this.GetButtonVisibleEx(RibbonIdPressRepairEBRFormulas) ||
						this.GetButtonVisibleEx(RibbonIdPressRepairEBRFormulasAllSheets))
					{
						bVisible = true;
					}
					else
					{
						bVisible = false;
					}
					break;
				case RibbonIdPressEQAMigrationDropdown:
					// Same pattern for the migration dropdown and its two children.
					if (this.GetButtonVisibleEx(RibbonIdPressEQAMigration) ||
					    this.GetButtonVisibleEx(RibbonIdPressEQAMigrationAllSheets))
					{
						bVisible = true;
					}
					else
					{
						bVisible = false;
					}
					break;
				case RibbonIdPressConvertReport2ExcelFormulas:
				case RibbonIdPressConvertWorkbook2ExcelFormulas:
					{
						
						// Visible only at the Design access level for formula-based reporting, and
						// on the right kind of sheet. That is either a formatted-report design
						// sheet, or a formatted-report sheet whose report is neither select nor
						// snapshot. Example: a formatted-report sheet holding a snapshot makes the
						// first group true, so the button is hidden.
						if (((neonSheetType != Worksheet2ContentBinding.WorksheetContentTypes.FormattedReport ||
							NeonGlobals.currentReport.IsSelect() ||
							NeonGlobals.currentReport.IsSnapshot()) &&
							neonSheetType != Worksheet2ContentBinding.WorksheetContentTypes.FormattedReportDesign)
						||
						NorvoNor.NeonGlobals.IsExcelFormulaBasedReportingEnabled() != NorvoNor.NeonGlobals.EBRAccess.Design)
						{
							bVisible = false;
						}
						else
						{
							bVisible = true;
						}
					}
					break;
				case RibbonIdPressDocumentUploadDropdown:
				case RibbonIdPressDocumentUpload:
				case RibbonIdPressDocumentUploadAs:
				{
					// Upload needs Design access and formulas mode; Upload As also needs the
					// current document to be a shared report.
					if (NorvoNor.NeonGlobals.IsExcelFormulaBasedReportingEnabled() != NorvoNor.NeonGlobals.EBRAccess.Design ||
						IsNeonExcelFormulasMode() == false)
					{
						bVisible = false;
					}
					else
					{
						if (controlId == RibbonIdPressDocumentUploadAs)
						{
							bVisible = NorvoNor.Helpers.Document2ContentBinding.SharedDocumentContent.IsSharedReport();
						}
						else
						{
							bVisible = true;
						}
					}

					break;
				}
				case RibbonIdPressPredictSignalsMenu:
				case RibbonIdContextPredictSignals:
				case RibbonIdContextPressPredictSignalsMenu:
				{
					// Signal menu visibility is delegated with the sheet type read earlier.
					bVisible = GetVisiblityForSignalsMenu(neonSheetType);
					break;
				}
				case RibbonIdPressResolveSignals:
				case RibbonIdContextPressResolveSignals:
					// Resolve signals has no condition that shows it.
					bVisible = false;
					break;
				case RibbonIdPressSignalContext:
				case RibbonIdContextPressSignalContext:
				case RibbonIdPressSignalForAllLines:
				case RibbonIdPressSignalsForSelectedLines:
				case RibbonIdPressHideSignals:
				case RibbonIdContextPressSignalForAllLines:
				case RibbonIdContextPressSignalsForSelectedLines:
				case RibbonIdContextPressHideSignals:
					// These signal entries have no further condition once the initial guard
					// passes.
					bVisible = true;
					break;
				case RibbonIdPressTakeSnapshotDropdown:
				case RibbonIdPressTakeSnapshotPersistent:
				case RibbonIdPressTakeSnapshotEmail:
					{
						// Snapshots are offered only on a formatted-report sheet whose report is
						// neither select nor snapshot.
						if ((neonSheetType != Worksheet2ContentBinding.WorksheetContentTypes.FormattedReport ||
							NeonGlobals.currentReport.IsSelect() ||
							NeonGlobals.currentReport.IsSnapshot()))
						{
							bVisible = false;
						}
						else
						{
							bVisible = true;
						}
					}
					break;
				case RibbonIdPressCopyFormulas:
					{
						// Hidden only when all three fail. Any one of these shows it: a usable
						// formatted report, an Adhoc sheet on a non-ESM model, or formulas mode.
						// The ESM test reads the model info, not the view.
						if ((neonSheetType != Worksheet2ContentBinding.WorksheetContentTypes.FormattedReport ||
						     NeonGlobals.currentReport.IsSelect() ||
						     NeonGlobals.currentReport.IsSnapshot()) &&
						    (neonSheetType != Worksheet2ContentBinding.WorksheetContentTypes.Adhoc || NeonGlobals.currentModelInfo.m_bEsmModel == true) &&
						    (IsNeonExcelFormulasMode() == false))
						{
							bVisible = false;
						}
						else
						{
							bVisible = true;
						}

						break;
					}
				case RibbonIdPressPasteFormulas:
					{
						// Paste needs formulas mode only; copy accepts more sources.
						if (IsNeonExcelFormulasMode() == false)
						{
							bVisible = false;
						}
						else
						{
							bVisible = true;
						}

						break;
					}
				case RibbonIdPressCommentSetting:
				{
					// Also needs server-side comment support for formula-based reporting.
					if (IsNeonExcelFormulasMode() == false || NorvoNorCF.Get.Comments.ServerEBREnabled == false)
					{
						bVisible = false;
					}
					else
					{
						bVisible = true;
					}

					break;
				}
				case RibbonIdPressRepairEBRFormulas:
				case RibbonIdPressRepairEBRFormulasAllSheets:
					{
						// Repair needs the double-quote encoding switch as well as formulas mode.
						if (NeonGlobals.IsEnableDoubleQuoteEncoding4EBR() == false || IsNeonExcelFormulasMode() == false)
						{
							bVisible = false;
						}
						else
						{
							bVisible = true;
						}
					}
					break;
				case RibbonIdPressEQAMigration:
				case RibbonIdPressEQAMigrationAllSheets:
					{
						// Migration needs the cube value conversion switch as well as formulas
						// mode.
						if (NeonGlobals.IsEnableCubeValueConversion() == false || IsNeonExcelFormulasMode() == false)
						{
							bVisible = false;
						}
						else
						{
							bVisible = true;
						}
					}
					break;
				case RibbonIdPressTakeSnapshotFile:
					{
						// The file snapshot depends only on formulas mode, unlike the report
						// snapshots above.
						if ((IsNeonExcelFormulasMode() == false))
						{
							bVisible = false;
						}
						else
						{
							bVisible = true;
						}

						break;
					}
				case RibbonIdPressSubVarsRun:
				{
					// Follows whether a substitution-variable run is in progress.
					if (SubVarRun.IsSubstVarsRun() == false)
					{
						bVisible = false;
					}
					else
					{
						bVisible = true;
					}
					break;
				}
				case RibbonIdCTP:
					// Returns false regardless of state.
					return false;
				case RibbonIdPressZoominDataLeaf:
				case RibbonIdPressZoominDataLeafContextMenu:
					// we may be disabling these through SC
					return NorvoNor.NeonGlobals.enableZoomInDataLeafLevels;
				case RibbonIdAdhocOptionDisplay:
				case RibbonIdAdhocOptionSuppressRows:
				case RibbonIdAdhocOptionSuppressCols:
				case RibbonIdAdhocOptionIndent:
				case RibbonIdAdhocOptionNumberFormat:
				case RibbonIdAdhocOptionColumnWidth:
					// visibility is based on whether the module is enabled, plus which tab (only in certain tabs visble),
					// and whether the always show option is selected)
					bVisible = (NorvoNor.NeonGlobals.enableDisplayViewProps &&
					            NeonGlobals.m_oAdhocPropertiesShowAlways.IsTrue &&
					            bControlMainActionEnabled &&
					            !NeonGlobals.bViewDesignPropertiesMode &&
					            (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView ||
					             NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView));
					break;
				case RibbonIdAdhocOptionsDropdownMenu: // of viewprop buttons AND dropdown menus:
				case RibbonIdAdhocOptionDisplayMenu:
				case RibbonIdAdhocOptionSuppressRowsMenu:
				case RibbonIdAdhocOptionSuppressColsMenu:
				case RibbonIdAdhocOptionIndentMenu:
				case RibbonIdAdhocOptionNumberFormatMenu:
				case RibbonIdAdhocOptionShowAlwaysToggle:
					// the menus visibility a little different - all drop downs, plus the always on toggle
					bVisible = (NorvoNor.NeonGlobals.enableDisplayViewProps &&
					            bControlMainActionEnabled &&
					            !NeonGlobals.bViewDesignPropertiesMode &&
					            (NeonGlobals.currentSubMenuSelection == RibbonIdRunAdhocView ||
					             NeonGlobals.currentSubMenuSelection == RibbonIdDesignAdhocView));
					break;
				case RibbonIdPressGoToSourceSignalContext:
					// Only offered on the signal-context sheet, the same sheet the drill-through
					// fallback checks.
					if (GetNeonSheetId() == NeonSheetIDs.SheetIdPredictSignalContext)
					{
						bVisible = true;
					}
					break;
				case RibbonIdPressDataHistoryContextMenu:
					// Visible without further conditions once the initial guard passes.
					bVisible=true;
					break;
			}
			// Cases that ended with break return the value they set here; the early returns above
			// bypass it.
			return bVisible;
		}
	}
}
