using System;
using System.ComponentModel;
using PhotoKioskGenerator;

namespace Priveria.PhotoKioskGenerator.Operations
{
    /// <summary>
    /// The UI-thread view of one operation in the Operations panel. The operation raises its
    /// changes on worker threads, so each one is passed on through the application's dispatcher.
    /// </summary>
    public class OperationInfo : INotifyPropertyChanged
    {
        private readonly App _application;
        private readonly Operation _operation;

        public OperationInfo(App application, Operation operation)
        {
            _application = application;
            _operation = operation;
            _operation.OperationChanged += OnOperationChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Id
        {
            get { return _operation.Id; }
        }

        public string Label
        {
            get { return _operation.Label; }
        }

        public string State
        {
            get { return Operation.GetOperationStateDescription(_operation.State); }
        }

        public string StateMessage
        {
            get { return _operation.StateMessage; }
        }

        public int Progress
        {
            get { return _operation.Progress; }
        }

        public string Result
        {
            get { return Operation.GetOperationResultDescription(_operation.Result); }
        }

        public string ResultMessage
        {
            get { return _operation.ResultMessage; }
        }

        public string ResultLog
        {
            get { return _operation.ResultLog; }
        }

        public bool CanCancel
        {
            get { return !_operation.IsFinishingOrFinished; }
        }

        public void Cancel(bool cancelledByUser)
        {
            _operation.Cancel(cancelledByUser);
        }

        /// <summary>
        /// The change type names the property that changed; a change of state also changes
        /// whether the operation can still be cancelled.
        /// </summary>
        private void OnOperationChanged(object sender, OperationEventArgs e)
        {
            _application.Dispatcher.BeginInvoke(new Action(() =>
            {
                OnPropertyChanged(e.ChangeType.ToString());
                if (e.ChangeType == OperationChangeType.State)
                    OnPropertyChanged("CanCancel");
            }));
        }

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
