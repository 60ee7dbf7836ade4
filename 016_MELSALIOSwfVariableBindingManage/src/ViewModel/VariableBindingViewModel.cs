/*
 * Binds variables of a source device to variables of a target device and keeps that screen's
 * checkboxes and buttons in step. The constructor copies the projects, devices and communication
 * strategy from a VariableBindingModel, then LoadInstances fetches the source instances with their
 * existing bindings and the target instances. It pairs each source with at most one candidate
 * destination, preselects rows, and publishes the Create, Resolve and Delete button states through
 * EventsManager. Button clicks come back through the static ButtonClickEvent, and each action
 * works on the rows' FlagSelected and FlagBind flags, calls BindingUtility, then reloads
 * everything. The two select-all checkboxes clear each other.
 */
using MELSALIO.Swf.TopologyManagement;
using MELSALIO.Swf.VariableBindingManagementUI.Localization;
using MELSALIO.Swf.VariableBindingManagementUI.Models;
using MELSALIO.Swf.VariableBindingManagementUI.Utilities;
using MELSALIO.Swf.VariableManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELSALIO.Swf.VariableBindingManagementUI.ViewModel
{
    /// <summary>
    /// This viewmodel taking care for performing variable binding between the variables
    /// </summary>
    public class VariableBindingViewModel : BaseViewModel
    {
        #region Private Members

        private CommunicationStrategy _communicationStrategy;

        /// <summary>
        /// Created lazily on first read and then reused; it sets no can-execute check, so
        /// RelayCommand always reports it as executable.
        /// </summary>
        private RelayCommand _enableButtonCommand;

        /// <summary>
        /// Backing fields for the two select-all checkboxes; the handlers write each other's field
        /// directly, bypassing the setters, so clearing one box does not run the other box's
        /// selection logic.
        /// </summary>
        private bool _selectAllInconsistentCheckBox, _selectAllSourceCheckbox;

        private InstanceModel _selectedSourceInstance;

        private DeviceBindingVariables _sourceDevice;

        private List<InstanceModel> _sourceInstanceVariables;

        /// <summary>
        /// Fixed at construction together with _targetProjectReference; every BindingEntity and
        /// every create, delete and resolve call reuses these values.
        /// </summary>
        private readonly ParticipantProjectId _sourceProjectId;

        private Device _targetDevice;

        /// <summary>
        /// Filled by LoadTargetInstances and sorted by name; GetDestInstanceList searches it, so it
        /// must be loaded before that method is used.
        /// </summary>
        private List<InstanceModel> _targetInstanceVariables;

        private readonly IParticipantProjectReference _targetProjectReference;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the communication strategy
        /// </summary>
        public CommunicationStrategy CommunicationStrategy
        {
            get { return _communicationStrategy; }
            set
            {
                // Changing the strategy does not reload anything; the new StrategyId is only used
                // from the next LoadInstances call onward.
                _communicationStrategy = value;
                OnPropertyChanged("CommunicationStrategy");
            }
        }

        /// <summary>
        /// This command is helpful for enable/disable the buttons
        /// </summary>
        public RelayCommand EnableButtonCommand
        {
            get { return _enableButtonCommand ?? (_enableButtonCommand = new RelayCommand(ToEnableButtonEvent)); }
        }

        /// <summary>
        /// Gets or sets the selectAll inconsistent checkbox
        /// </summary>
        public bool SelectAllInconsistentCheckBox
        {
            get { return _selectAllInconsistentCheckBox; }
            // The field is set before SelectAllInconsistentCheckBoxEvent runs, because that method
            // reads the property to decide whether to select anything.
            set { _selectAllInconsistentCheckBox = value; OnPropertyChanged("SelectAllInconsistentCheckBox"); SelectAllInconsistentCheckBoxEvent(); }
        }

        /// <summary>
        /// Gets or sets the selectAll source checkbox
        /// </summary>
        public bool SelectAllSourceCheckbox
        {
            get { return _selectAllSourceCheckbox; }
            // Setting this to either value rewrites FlagSelected on every source row, even when
            // the value has not changed.
            set { _selectAllSourceCheckbox = value; OnPropertyChanged("SelectAllSourceCheckbox"); SelectAllSourceInstancesCheckBoxEvent(); }
        }

        /// <summary>
        /// Gets or sets the selected source instance
        /// </summary>
        public InstanceModel SelectedSourceInstance
        {
            get { return _selectedSourceInstance; }
            set
            {
                _selectedSourceInstance = value;
                OnPropertyChanged("SelectedSourceInstance");
            }
        }

        /// <summary>
        /// Gets or sets the source device
        /// </summary>
        public DeviceBindingVariables SourceDevice
        {
            get { return _sourceDevice; }
            set { _sourceDevice = value; OnPropertyChanged("SourceDevice"); }
        }

        /// <summary>
        /// Gets or sets the source instance variables
        /// </summary>
        public List<InstanceModel> SourceInstanceVariables
        {
            get { return _sourceInstanceVariables; }
            set { _sourceInstanceVariables = value; OnPropertyChanged("SourceInstanceVariables"); }
        }
        
        /// <summary>
        /// Gets or sets the target device
        /// </summary>
        public Device TargetDevice
        {
            get { return _targetDevice; }
            set { _targetDevice = value; OnPropertyChanged("TargetDevice"); }
        }

        /// <summary>
        /// Gets the destination instance list
        /// </summary>
        /// <param name="sourceInstance">The source instance</param>
        /// <returns>Returns the destination instance list</returns>
        public IEnumerable<InstanceModel> GetDestInstanceList(InstanceModel sourceInstance)
        {
            // The result holds at most one entry: a match through the existing binding is tried
            // first, then a match by name and base type name, and an empty list means no
            // candidate.
            var result = new List<InstanceModel>();

            if (sourceInstance.FlagBind && sourceInstance.DestinationBinding != null)
            {
                // Matches by the value of the instance id rather than by name, so a bound target
                // that was renamed is still found. If the binding's DestId has no target, control
                // falls through to the name search.
                var firstOrDefault = _targetInstanceVariables.FirstOrDefault(i => i.InstanceId.Value == sourceInstance.DestinationBinding.DestId.Value);
                if (firstOrDefault != null)
                {
                    // A new InstanceModel is built, so setting FlagSelected does not change the
                    // entry held in _targetInstanceVariables; FlagSelected true marks the
                    // destination as already bound.
                    var bindingInstance = new InstanceModel 
                    {FlagSelected = true,
                        InstanceId = firstOrDefault.InstanceId,
                        ParentId = firstOrDefault.ParentId,
                        TypeId = firstOrDefault.TypeId,
                        Name = firstOrDefault.Name,
                        OriginalInstance = firstOrDefault.OriginalInstance,
                        InstanceBaseType = firstOrDefault.InstanceBaseType};

                    result.Add(bindingInstance);
                    return result;
                }
            }

            // Fallback suggestion: a target with the same name and the same base type name. For
            // example, a source "Speed" of base type "INT" pairs with the target "Speed" of base
            // type "INT" but not with a target "Speed" of base type "REAL".
            var orDefault = _targetInstanceVariables.FirstOrDefault((InstanceModel i) => i.Name == sourceInstance.Name && i.InstanceBaseType.Name == sourceInstance.InstanceBaseType.Name);
            if (orDefault != null)
            {
                // Same copy as above, but left unselected because this is only a suggested
                // destination, not an existing binding.
                var instance = new InstanceModel {FlagSelected = false,
                    InstanceId = orDefault.InstanceId,
                    ParentId = orDefault.ParentId,
                    TypeId = orDefault.TypeId,
                    Name = orDefault.Name,
                    OriginalInstance = orDefault.OriginalInstance,
                    InstanceBaseType = orDefault.InstanceBaseType};
                result.Add(instance);
                return result;
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="VariableBindingViewModel"/> class.
        /// </summary>
        /// <param name="commonObjectHolder">The object holder</param>
        /// <param name="variableBindingModel">The variable binding model</param>
        public VariableBindingViewModel(CommonObjectHolder commonObjectHolder, VariableBindingModel variableBindingModel)
        {
            try
            {
                if (variableBindingModel == null)
                {
                    throw new ArgumentNullException(nameof(variableBindingModel));
                }

                // Values are taken from the model once; later changes to that model object do not
                // reach this view model.
                _sourceProjectId = variableBindingModel.SourceProjectId;
                _targetProjectReference = variableBindingModel.TargetProjectReference;
                _sourceDevice = variableBindingModel.SourceDevice;
                _targetDevice = variableBindingModel.TargetDevice;
                _communicationStrategy = variableBindingModel.CommunicationStrategy;

                ObjectHolder = commonObjectHolder;
                // LoadInstances already ends with EnableDisableButtons, so the call after it
                // publishes the same button states a second time.
                LoadInstances();
                EnableDisableButtons();
                // Subscribed last, so this instance receives button clicks only if loading did not
                // throw. The static event keeps a reference to this instance until
                // UnsubscribeEvents removes the handler.
                EventsManager.ButtonClickEvent += EventsManager_ButtonClickEvent;
            }
            catch (Exception )
            {
               
            }
        }

        /// <summary>
        /// Fires when the button click event raised
        /// </summary>
        /// <param name="viewName">The name of the view</param>
        /// <param name="command">The command</param>
        private void EventsManager_ButtonClickEvent(string viewName, string command)
        {
            // The event is shared by every view, so clicks meant for other views are ignored; view
            // name and command are compared without regard to case, and unknown commands do
            // nothing.
            if (!viewName.Equals("VariableBindingView", StringComparison.InvariantCultureIgnoreCase)) return;
            if (command.Equals("Create", StringComparison.InvariantCultureIgnoreCase))
            {
                CreateInstanceBindingCommandEvent();
            }
            else if (command.Equals("Delete", StringComparison.InvariantCultureIgnoreCase))
            {
                DeleteInstanceBindingCommandEvent();
            }
            else if (command.Equals("Resolve", StringComparison.InvariantCultureIgnoreCase))
            {
                ResolveInstanceBindingCommandEvent();
            }
        }

        /// <summary>
        /// Selects all the inconsistent checkboxes
        /// </summary>
        public void SelectAllInconsistentCheckBoxEvent()
        {
            // Every row is cleared first, so unticking the box leaves nothing selected, and
            // ticking it selects only the inconsistent rows.
            UnselectAllInstances();
            _selectAllSourceCheckbox = false;
            OnPropertyChanged("SelectAllSourceCheckbox");

            if (!SelectAllInconsistentCheckBox) return;

            // A row is inconsistent when it is bound, has a destination binding, and that binding
            // reports IsValid false; unbound rows and bound rows without a binding object stay
            // unselected.
            foreach (var checkboxStatus in SourceInstanceVariables.Where(flagBind => flagBind.FlagBind && flagBind.DestinationBinding != null && !flagBind.DestinationBinding.IsValid).ToList())
            {
                checkboxStatus.FlagSelected = true;
            }
        }

        /// <summary>
        /// Performs binding creation between source and target instances
        /// </summary>
        private void CreateInstanceBindingCommandEvent()
        {
            var dialog = ObjectHolder.MessageDialogService.QuestionDialog(BindingTranslationSource.Instance["BindingFor"] + " " + TargetDevice.Name, BindingTranslationSource.Instance["DoYouWantToCreateBinding"]);
            // Any answer other than Positive cancels, and no binding service is called.
            if (dialog != ResultMessageDialog.Positive) return;
            // Only selected rows that are not yet bound are sent, so selected rows that already
            // have a binding are skipped here.
            var selectedInstances = _sourceInstanceVariables.Where(i => i.FlagSelected && !i.FlagBind).ToList();

            BindingUtility.ApplyBinding(ObjectHolder.DataExchangeService,
                ObjectHolder.DataBindingService,
                new BindingEntity
                {
                    SourceProjectId = _sourceProjectId,
                    SourceDevice = _sourceDevice,
                    TargetProjectReference = _targetProjectReference,
                    TargetDevice = _targetDevice,
                    CommunicationStrategyId = _communicationStrategy.StrategyId
                }, selectedInstances);

            // Reloads from the services, so the flags, the destination pairings and the button
            // states all reflect the new bindings.
            LoadInstances();
        }

        /// <summary>
        /// Performs delete binding operation
        /// </summary>
        private void DeleteInstanceBindingCommandEvent()
        {
            var dialog = ObjectHolder.MessageDialogService.QuestionDialog(BindingTranslationSource.Instance["BindingFor"] + " " + TargetDevice.Name, BindingTranslationSource.Instance["DoYouWantToDeleteBinding"]);
            if (dialog != ResultMessageDialog.Positive) return;
            // Only selected, bound rows count; the Id of each row's destination binding is
            // collected, and the target project reference decides where the delete happens.
            var dataBindingIds = _sourceInstanceVariables.Where(i => i.FlagSelected && i.FlagBind).Select(e => e.DestinationBinding.Id).ToList();
            BindingUtility.DeleteBinding(ObjectHolder.DataBindingService,_targetProjectReference, dataBindingIds);

            LoadInstances();
        }

        /// <summary>
        /// Performs enable disable buttons
        /// </summary>
        private void EnableDisableButtons()
        {
            try
            {
                // Create is enabled when at least one selected row is unbound; the && order means
                // DestinationBinding is read only for selected, bound rows in the next check.
                bool res = SourceInstanceVariables.Any(e => !e.FlagBind && e.FlagSelected);
                EventsManager.InvokeButtonStateEvent("Create", res);

                // Resolve is enabled when a selected, bound row has an invalid binding. Delete is
                // enabled for any selected, bound row, so Resolve implies Delete.
                res = SourceInstanceVariables.Any(e => e.FlagBind && e.FlagSelected && !e.DestinationBinding.IsValid);
                EventsManager.InvokeButtonStateEvent("Resolve", res);

                res = SourceInstanceVariables.Any(e => e.FlagBind && e.FlagSelected);
                EventsManager.InvokeButtonStateEvent("Delete", res);
            }
            catch (Exception)
            {
                
            }
        }
        
        /// <summary>
        /// This is useful for loading instances in both source and target
        /// </summary>
        private void LoadInstances()
        {
            // Sources must be loaded first, because LoadTargetInstances pairs each source row with
            // a destination; default selection and button states come last so they see the fresh
            // lists.
            SourceInstanceVariables = BindingUtility.GetInstancesWithBinding(ObjectHolder.DataExchangeService, ObjectHolder.DataBindingService,
                 new BindingEntity
                 {
                     SourceProjectId = _sourceProjectId,
                     SourceDevice = _sourceDevice,
                     TargetProjectReference = _targetProjectReference,
                     TargetDevice = _targetDevice,
                     CommunicationStrategyId = _communicationStrategy.StrategyId
                 }).ToList();

            LoadTargetInstances();

            SetFlagSelectForAllInconsistent();

            EnableDisableButtons();
        }

        /// <summary>
        /// Loads the target instance in list
        /// </summary>
        private void LoadTargetInstances()
        {
            // The strategy id narrows which target instances are returned; the list is sorted by
            // name, so FirstOrDefault in GetDestInstanceList picks the first match in name order.
            _targetInstanceVariables = InternalProjectHelper.GetInstances(ObjectHolder.DataExchangeService.VariableService,
                _targetProjectReference, _targetDevice, CommunicationStrategy.StrategyId).OrderBy(e=> e.Name).ToList();
            SetDestinationInstances();
        }

        /// <summary>
        /// Resolves the binding
        /// </summary>
        private void ResolveInstanceBindingCommandEvent()
        {
            // Unlike create and delete, resolve asks for no confirmation. It sends the BindingInfo
            // of every selected, bound row whose binding is invalid.
            var selectedInstances = _sourceInstanceVariables.Where(i => i.FlagSelected && i.FlagBind && !i.DestinationBinding.IsValid).Select(e=> e.DestinationBinding.BindingInfo).ToList();

            BindingUtility.ResolveBinding(ObjectHolder.DataBindingService, _targetProjectReference, selectedInstances);

            LoadInstances();
        }

        /// <summary>
        /// Selects all instances
        /// </summary>
        private void SelectAllSourceInstancesCheckBoxEvent()
        {
            try
            {
                // Clears the other box's field directly so its handler, which unselects every row,
                // does not also run.
                _selectAllInconsistentCheckBox = false;
                OnPropertyChanged("SelectAllInconsistentCheckBox");
                foreach (InstanceModel instance in SourceInstanceVariables)
                {
                    instance.FlagSelected = SelectAllSourceCheckbox;
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Sets the destination instances
        /// </summary>
        private void SetDestinationInstances()
        {
            foreach (var sourceInstance in SourceInstanceVariables)
            {
                // Each source row gets a new list with zero or one destination, built from the
                // current target list.
                sourceInstance.SelectedDestInstances = GetDestInstanceList(sourceInstance).ToList();
            }
        }

        /// <summary>
        /// Sets the flag selected for all inconsistent instances
        /// </summary>
        private void SetFlagSelectForAllInconsistent()
        {
            // With no rows, nothing changes, and both checkboxes keep their previous values.
            if (SourceInstanceVariables == null || !SourceInstanceVariables.Any()) return;

            if (!SourceInstanceVariables.Any(s => s.FlagBind))
            {
                // When nothing is bound yet, this goes through the property setter, so every row
                // is selected and the inconsistent checkbox is cleared.
                SelectAllSourceCheckbox = true;
            }
            else
            {
                foreach (InstanceModel instance in SourceInstanceVariables)
                {
                    // Otherwise unbound rows are selected and bound rows cleared; for example,
                    // with three rows where one is bound, the two unbound rows become selected and
                    // Create is enabled.
                    instance.FlagSelected = !instance.FlagBind;
                }
            }
        }

        /// <summary>
        /// Unselects all the instances
        /// </summary>
        private void UnselectAllInstances()
        {
            foreach (InstanceModel instance in SourceInstanceVariables)
            {
                instance.FlagSelected = false;
            }
        }

        /// <summary>
        /// Fires when the button clicked in UI
        /// </summary>
        /// <param name="send">The parameter</param>
        private void ToEnableButtonEvent(object send)
        {
            EnableDisableButtons();
        }

        /// <summary>
        /// Resets the selected instance
        /// </summary>
        public void ResetSelectedInstances()
        {
            // Copies the edited destination list back onto the source row with the same
            // InstanceId. SelectedSourceInstance must be set, and First throws when no row
            // matches.
            SourceInstanceVariables.First(si => si.InstanceId == this.SelectedSourceInstance.InstanceId).SelectedDestInstances = this.SelectedSourceInstance.SelectedDestInstances;
        }

        /// <summary>
        /// Unsubscribes the events
        /// </summary>
        internal void UnsubscribeEvents()
        {
            // Must be called when the view is dropped; otherwise the static event keeps this
            // instance alive and still handling clicks for "VariableBindingView".
            EventsManager.ButtonClickEvent -= this.EventsManager_ButtonClickEvent;
        }
    }
}
