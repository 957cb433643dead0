/*
 * ICommand wrappers for view bindings. Two of them send a fixed MonexRequest over a shared
 * MonexConnection, and the rest pass the command parameter to a stored callback, doing nothing
 * when that callback is null.
 */
using WelsaTro.Monex;
using WelsaTro.Types;
using System;
using System.Windows.Controls;

namespace WelsaTro.Commands
{
    public class ScanBarcodeCommand : CommandBase
    {

        private readonly MonexConnection _Monex;

        public ScanBarcodeCommand(MonexConnection Monex)
        {
            _Monex = Monex;
        }

        public override void Execute(object paramater)
        {
            // Each execution sends a new BARCODE request and ignores the parameter.
            _Monex.SendRequest(new MonexRequest(TransactionType.BARCODE));
        }
    }

    public class CancelCommand : CommandBase
    {

        private readonly MonexConnection _Monex;
        public CancelCommand(MonexConnection Monex)
        {
            _Monex = Monex;
        }

        public override void Execute(object paramater)
        {
            // Sends a CANCEL request over the same connection type and ignores the parameter.
            _Monex.SendRequest(new MonexRequest(TransactionType.CANCEL));
        }
    }


    public class AddCharacterCommand : CommandBase
    {

        private Action<string> Callback;
        public AddCharacterCommand(Action<string> Callback)
        {
            this.Callback = Callback;
        }

        public override void Execute(object parameter)
        {
            // A parameter that is not a string reaches the callback as null, because as returns
            // null instead of throwing.
            Callback?.Invoke(parameter as string);
            
        }
    }

    public class CallbackCommand : CommandBase
    {

        private Action Callback;
        public CallbackCommand(Action Callback)
        {
            this.Callback = Callback;
        }

        public override void Execute(object parameter)
        {
            // The parameter is ignored.
            Callback?.Invoke(); 
        }
    }

    public class SelectObjectCommand : CommandBase
    {

        private Action<int> Callback;
        public SelectObjectCommand(Action<int> Callback)
        {
            this.Callback = Callback;
        }

        public override void Execute(object parameter)
        {
            // This is an unboxing cast, so a null parameter or one that is not a boxed int throws
            // here instead of being converted.
            Callback?.Invoke((int)parameter);

        }
    }

    public class SelectAmountCommand : CommandBase
    {

        private Action<decimal> Callback;
        public SelectAmountCommand(Action<decimal> Callback)
        {
            this.Callback = Callback;
        }

        public override void Execute(object parameter)
        {
            // The parameter must be a boxed decimal exactly. A boxed int or double throws instead
            // of converting.
            Callback?.Invoke((decimal)parameter);

        }
    }

    /// <summary>
    /// Prints the parameter and calls the stored callback with it as the sender and, when it is
    /// one, as the TextChangedEventArgs.
    /// </summary>
    public class TextDelegateCommand : CommandBase
    {

        private Action<object, TextChangedEventArgs> Callback;
        public TextDelegateCommand(Action<object, TextChangedEventArgs> Callback)
        {
            this.Callback = Callback;
        }

        public override void Execute(object parameter)
        {
            // Any exception from printing or from the callback is written to the console and
            // swallowed, so it never reaches the binding.
            try
            {
             

                Console.WriteLine(parameter);
                Callback?.Invoke(parameter, parameter as TextChangedEventArgs);
                
            }

            catch (Exception ex)
            {
                Console.Write(ex);
            }

        }
    }
}
