/*
 * Shows a list of audit entries by copying them into an observable collection the view can bind
 * to.
 */
using CalbeTra.Helpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CalbeTra.ViewModels
{
    public class StatusLogViewModel : BaseViewModel
    {
        public StatusLogViewModel(List<AuditModel> logs)
        {
            // The collection is a new copy, so later changes to the passed list do not appear in
            // it; a null list throws.
            StatusLogs = new ObservableCollection<AuditModel>(logs);
        }
        #region Binding Properties
        public ObservableCollection<AuditModel> StatusLogs
        {
            get { return statusLogs; }
            set
            {
                SetProperty(ref statusLogs, value);
            }
        }


        #endregion

        #region Private Members
        private ObservableCollection<AuditModel> statusLogs;
        #endregion
    }
}
