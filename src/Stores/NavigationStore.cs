/*
 * Holds the view model being shown and raises CurrentViewModelChanged on every assignment, even
 * when the same instance is assigned again. PendingViewModel is a plain field with no
 * notification.
 */
using WelsaTro.ViewModel;
using System;


namespace WelsaTro.Stores
{
    public class NavigationStore 
    {
        public ViewModelBase PendingViewModel;
        private ViewModelBase _CurrentViewModel;

        public event Action CurrentViewModelChanged;
        public ViewModelBase CurrentViewModel
        {
            get => _CurrentViewModel;
            set
            {
                _CurrentViewModel = value;
                OnCurrentViewModelChanged();
            }
        }
        private void OnCurrentViewModelChanged()
        {
            CurrentViewModelChanged?.Invoke();
        }
    }
}
