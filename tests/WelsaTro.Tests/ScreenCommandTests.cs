/*
 * These tests check that each screen command hands the parameter given to Execute to its callback,
 * converting it to the callback's type. They also check that NavigationStore raises
 * CurrentViewModelChanged on every assignment, even a repeated one.
 */
using System.Windows.Controls;
using WelsaTro.Commands;
using WelsaTro.Stores;
using WelsaTro.ViewModel;
using Xunit;

namespace WelsaTro.Tests
{
    // Job 26: the screen commands that need no terminal, and the navigation store.
    public class ScreenCommandTests
    {
        /// <summary>
        /// Gives the store a concrete view model to hold.
        /// </summary>
        private class HomeViewModel : ViewModelBase { }

        [Fact]
        public void CommandsCallTheirCallbacksWithTheParameter()
        {
            string character = null;
            new AddCharacterCommand(c => character = c).Execute("7");
            Assert.Equal("7", character);

            int calls = 0;
            new CallbackCommand(() => calls++).Execute(null);
            Assert.Equal(1, calls);

            int selected = 0;
            new SelectObjectCommand(i => selected = i).Execute(3);
            Assert.Equal(3, selected);

            decimal amount = 0;
            new SelectAmountCommand(a => amount = a).Execute(12.5m);
            Assert.Equal(12.5m, amount);

            object sender = null;
            TextChangedEventArgs args = null;
            TextChangedEventArgs changed = new TextChangedEventArgs();
            new TextDelegateCommand((s, e) => { sender = s; args = e; }).Execute(changed);
            // TextDelegateCommand is expected to pass the same argument as both the sender and the
            // event args.
            Assert.Same(changed, sender);
            Assert.Same(changed, args);
        }

        [Fact]
        public void NavigationStoreRaisesChangeOnEveryAssignment()
        {
            NavigationStore store = new NavigationStore();
            int changes = 0;
            store.CurrentViewModelChanged += () => changes++;
            HomeViewModel home = new HomeViewModel();
            store.CurrentViewModel = home;
            // Assigning the same instance again still raises the event, so two assignments give
            // two changes.
            store.CurrentViewModel = home;
            Assert.Same(home, store.CurrentViewModel);
            Assert.Equal(2, changes);
        }
    }
}
