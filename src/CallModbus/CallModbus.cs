/*
 * Drives Modbus TCP devices on port 502 through NModbus. Coils opens a new TcpClient for each read
 * or write. ModbusService queues a service's wash functions, and a timer writes them one per tick,
 * spacing the steps by each function's duration and recording which coils are on.
 * AutowashModbusService instead writes an ordered list of actions synchronously, with Thread.Sleep
 * between them. Write failures in both services are reported through ErrorReportAPI.PublicCreate
 * with the terminal's name, type and day pass.
 */
using WelsaTro.Api;
using WelsaTro.Types;
using NModbus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace WelsaTro.CallModbus
{
    public static class Coils
    {
        /// <summary>
        /// Opens a connection for this single read and blocks on the async read through
        /// task.Result. Any error is printed and yields an empty array, so an empty result stands
        /// for failure.
        /// </summary>
        public static bool[] ReadCoils(string IpAddress, byte Slave, ushort StartAddress, ushort NumOfPoints)
        {

            

            try
            {
                using (TcpClient client = new TcpClient(IpAddress, 502))
                {
                    var factory = new ModbusFactory();
                    IModbusMaster Master = factory.CreateMaster(client);
                    // ReadAsync already catches read errors and returns an empty array, so the
                    // catch below handles errors such as the TCP connect failing.
                    Task<bool[]> task = Task.Run(async () => await ReadAsync(Master, Slave, StartAddress, NumOfPoints));
                    return task.Result;
                }

            }
            catch (Exception ex)
            {
                System.Console.Write(ex.ToString());
                return new bool[0];
            }
            

            
        }

        /// <summary>
        /// Same pattern as ReadCoils, but it reads discrete inputs instead of coils.
        /// </summary>
        public static bool[] ReadDiscreteInputs(string IpAddress, byte Slave, ushort StartAddress, ushort NumOfPoints)
        {

            try
            {
                using (TcpClient client = new TcpClient(IpAddress, 502))
                {
                    var factory = new ModbusFactory();
                    IModbusMaster Master = factory.CreateMaster(client);
                    Task<bool[]> task = Task.Run(async () => await ReadInputsAsync(Master, Slave, StartAddress, NumOfPoints));
                    return task.Result;
                }

            }
            catch (Exception ex)
            {
                System.Console.Write(ex.ToString());
                return new bool[0];
            }



        }

        /// <summary>
        /// Prints any error and returns an empty array instead of rethrowing it.
        /// </summary>
        public async static Task <bool[]> ReadInputsAsync(IModbusMaster Master, byte Slave, ushort StartAddress, ushort NumOfPoints)
        {

            try
            {
                return await Master.ReadInputsAsync(Slave, StartAddress, NumOfPoints);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return new bool[0];
            }

        }


        public static async Task<bool[]> ReadAsync( IModbusMaster Master, byte Slave, ushort StartAddress, ushort NumOfPoints) 
        {
            try
            {
                return await Master.ReadCoilsAsync(Slave, StartAddress, NumOfPoints);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return new bool[0];
            }
            
        }

        /// <summary>
        /// Unlike the reads, this does not catch anything. Connection and write errors propagate to
        /// the caller, which is how the services below learn of them and report them.
        /// </summary>
        public static void WriteCoil(string IPAddress, byte Slave, ushort StartAddress, bool IsOn)
        {
            using (TcpClient client = new TcpClient(IPAddress, 502))
            {
                var factory = new ModbusFactory();
                IModbusMaster Master = factory.CreateMaster(client);
                Master.WriteSingleCoil(Slave, StartAddress, IsOn);
            }
        }
    }

    /// <summary>
    /// One queued coil write: the function to switch, and whether to switch it on or off.
    /// </summary>
    struct QueueAction 
    {
        public  WashFunction Function { get; set; }
        public bool Active { get; set; }
    }

    

    /// <summary>
    /// Holds a first-in, first-out queue of coil writes that a timer drains. StartService and
    /// StopService enqueue, and ExecuteQueueAction dequeues one action per tick and writes it on a
    /// new thread.
    /// </summary>
    public class ModbusService
    {
        /// <summary>
        /// Its Interval doubles as the delay before the next queued step, and the timer stops
        /// itself once the queue is empty.
        /// </summary>
        private readonly System.Timers.Timer Timer;

        private readonly Queue<QueueAction> QueueActions;
        private readonly string CloudEndpoint;
       
        private Terminal Terminal;
        /// <summary>
        /// Functions whose last successful write switched them on. StopAllService switches these
        /// off. The list is locked on each use because Write threads change it.
        /// </summary>
        private readonly List<WashFunction> ActiveCoils;
        public ModbusService(string CloudEndpoint, Terminal Terminal)
        {
            this.CloudEndpoint = CloudEndpoint;
            this.Terminal = Terminal;
            ActiveCoils = new List<WashFunction>();
            // The first tick fires 1250 ms after construction. On an empty queue the handler sets
            // the interval to 250 ms and stops, so a later Start waits 250 ms before the first
            // write.
            Timer = new System.Timers.Timer(1250);
            Timer.Elapsed += new ElapsedEventHandler(ExecuteQueueAction);
            Timer.AutoReset = true;
            Timer.Enabled = true; 
            QueueActions = new Queue<QueueAction>();
        }

        /// <summary>
        /// Runs on a timer thread, while StartService and StopService enqueue from other threads;
        /// the queue is locked, so an enqueue can't fall between the empty check and the stop.
        /// </summary>
        private void ExecuteQueueAction(Object source, ElapsedEventArgs e) {
            
            QueueAction QA;
            lock (QueueActions)
            {
                if(QueueActions.Count == 0)
                {
                    Timer.Interval = 250;
                    Timer.Stop();
                    return;
                }

                // Only one action is taken per tick, so the queue advances at the pace set by the
                // interval.
                QA = QueueActions.Dequeue(); 
            }
            // The next step waits for this step's duration in milliseconds, at least 1 ms, since
            // Interval throws ArgumentException when it is zero or less.
            Timer.Interval = Math.Max(1, QA.Function.duration);
            // The write runs on its own thread so the timer handler returns at once. The next tick
            // can therefore fire while this write is still connecting.
            Thread Write = new Thread(() => this.Write(QA.Function, QA.Active));
            Write.Start();
            
        }

        /// <summary>
        /// Writes the coil and, only if the write succeeds, adds the function to or removes it from
        /// ActiveCoils. A failed write leaves ActiveCoils unchanged and sends an error report.
        /// </summary>
        private void Write(WashFunction Function, bool Active)
        {
            try
            {
                Coils.WriteCoil(Function.network_address, (byte)Function.slave_id, (ushort)Function.coil_number, Active);
                lock (ActiveCoils)
                {
                    if(Active)
                        ActiveCoils.Add(Function);
                    else
                        ActiveCoils.Remove(Function);
                }
            }
            catch(Exception ex)
            {
                ProgramError ProgramError = new ProgramError
                {
                    terminal_type = Terminal.terminal_type,
                    reported_at = DateTime.Now.ToString(),
                    terminal_name = Terminal.name,
                    viewmodel = "ModbusService",
                    action = "Error Writing To Coils",
                    stacktrace = ex.ToString()

                };
                ErrorReportAPI.PublicCreate(CloudEndpoint, ProgramError, Terminal.day_pass);
            }

           
           
        }

        /// <summary>
        /// Static variant for callers without a ModbusService. It writes immediately, bypassing the
        /// queue and timer, and does not touch ActiveCoils. The endpoint and terminal for the error
        /// report are passed in.
        /// </summary>
        public static void Write(WashFunction Function, bool Active, string _CloudEndpoint, Terminal _Terminal)
        {
            try
            {
                Coils.WriteCoil(Function.network_address, (byte)Function.slave_id, (ushort)Function.coil_number, Active);
            }
            catch (Exception ex)
            {
                ProgramError ProgramError = new ProgramError
                {
                    terminal_type = _Terminal.terminal_type,
                    reported_at = DateTime.Now.ToString(),
                    terminal_name = _Terminal.name,
                    viewmodel = "ModbusService",
                    action = "Error Writing To Coils",
                    stacktrace = ex.ToString()

                };
                ErrorReportAPI.PublicCreate(_CloudEndpoint, ProgramError, _Terminal.day_pass);
            }



        }

        /// <summary>
        /// Enqueues every wash function of the service as an "on" write, in array order, and starts
        /// the timer if it was stopped. It returns false only when building the queue throws, for
        /// example when Wash_Functions is null, after reporting the error.
        /// </summary>
        public bool StartService(Service Service)
        {
            try
            {
                // Example with durations A=500, B=0, C=1000. A is written on the next tick, B 500
                // ms later, C 1 ms after B, and 1000 ms after that the empty queue stops the
                // timer.
                for (int i = 0; i < Service.Wash_Functions.Length; i++)
                {
                    // Each enqueue takes the lock separately, so the timer may already dequeue
                    // earlier functions while later ones are still being added.
                    lock (QueueActions) QueueActions.Enqueue(new QueueAction { Function = Service.Wash_Functions[i], Active = true });

                }
            }
            catch (Exception ex)
            {
                ProgramError ProgramError = new ProgramError
                {
                    terminal_type = Terminal.terminal_type,
                    reported_at = DateTime.Now.ToString(),
                    terminal_name = Terminal.name,
                    viewmodel = "ModbusService",
                    action = "Error Starting Service",
                    stacktrace = ex.ToString()

                };
                ErrorReportAPI.PublicCreate(CloudEndpoint, ProgramError, Terminal.day_pass);
                return false;
            }
            // If the timer is already running, the new actions simply follow whatever is still
            // queued.
            if (!Timer.Enabled)
                Timer.Start();
            return true;

        }

        /// <summary>
        /// Enqueues the same functions as "off" writes in reverse order, so the last function
        /// switched on is the first switched off. For example, A, B, C are switched off as C, B, A,
        /// each followed by its own duration.
        /// </summary>
        public bool StopService(Service Service)
        {
            try
            {
                for (int i = Service.Wash_Functions.Length - 1; i >= 0; i--)
                {
                    lock (QueueActions) QueueActions.Enqueue(new QueueAction { Function = Service.Wash_Functions[i], Active = false });

                }
            }
            catch (Exception ex)
            {
                ProgramError ProgramError = new ProgramError
                {
                    terminal_type = Terminal.terminal_type,
                    reported_at = DateTime.Now.ToString(),
                    terminal_name = Terminal.name,
                    viewmodel = "ModbusService",
                    action = "Error Stopping Service",
                    stacktrace = ex.ToString()

                };
                ErrorReportAPI.PublicCreate(CloudEndpoint, ProgramError, Terminal.day_pass);
                return false;
            }
            if (!Timer.Enabled)
                Timer.Start();
            return true;

           
        }


        /// <summary>
        /// Switches off every coil recorded as on, synchronously and bypassing the queue and timer.
        /// A failure is reported for that coil and the loop moves on to the next. Actions still in
        /// the queue are left in place.
        /// </summary>
        public void StopAllService() 
        {
            // ActiveCoils is not cleared here; the loop runs over a copy taken under the lock, so
            // a Write thread adding or removing meanwhile does not disturb it.
            WashFunction[] Recorded;
            lock (ActiveCoils) Recorded = ActiveCoils.ToArray();
            foreach (WashFunction wf in Recorded)
            {
                try
                {
                    Coils.WriteCoil(wf.network_address, (byte)wf.slave_id, (ushort)wf.coil_number, false);

                }
                catch (Exception ex)
                {
                    ProgramError ProgramError = new ProgramError
                    {
                        terminal_type = Terminal.terminal_type,
                        reported_at = DateTime.Now.ToString(),
                        terminal_name = Terminal.name,
                        viewmodel = "ModbusService",
                        action = "Error Writing To Coils",
                        stacktrace = ex.ToString()

                    };
                    ErrorReportAPI.PublicCreate(CloudEndpoint, ProgramError, Terminal.day_pass);
                }

            }
        }
    }

    /// <summary>
    /// Common shape for autowash and gate function rows so both can share ExecuteActions. Delay is
    /// the wait in milliseconds after this action.
    /// </summary>
    struct AutowashModbusAction
    {
        public string IpAddress { get; set; }
        public int Slave { get; set; }
        public int Coil { get; set; }
        public bool Active { get; set; }
        public int Order { get; set; }
        public int Delay { get; set; }
    }

    /// <summary>
    /// Runs a sequence of coil writes on the calling thread, blocking it for the sum of the delays
    /// between them.
    /// </summary>
    public class AutowashModbusService
    {
        private readonly string CloudEndpoint;
        private readonly Terminal Terminal;
        /// <summary>
        /// Used whenever an action's delay is zero or negative.
        /// </summary>
        private const int DefaultDelayMs = 50;

        public AutowashModbusService(string cloudEndpoint, Terminal terminal)
        {
            CloudEndpoint = cloudEndpoint;
            Terminal = terminal;
        }

        public bool ExecutePackage(SpecialPackage package)
        {
            return ExecuteAutowashFunctions(package.autowash_functions);
        }

        public bool ExecuteAutowashFunctions(AutowashFunction[] functions)
        {
            // A null or empty list counts as success and writes nothing.
            if (functions == null || functions.Length == 0)
                return true;

            List<AutowashModbusAction> actions = new List<AutowashModbusAction>();
            for (int index = 0; index < functions.Length; index++)
            {
                actions.Add(new AutowashModbusAction
                {
                    IpAddress = functions[index].ip_address,
                    Slave = functions[index].slave,
                    Coil = functions[index].coil,
                    Active = functions[index].active,
                    Order = functions[index].order,
                    Delay = functions[index].delay
                });
            }

            return ExecuteActions(actions);
        }

        /// <summary>
        /// Same mapping as ExecuteAutowashFunctions, applied to gate functions.
        /// </summary>
        public bool ExecuteGateFunctions(GateFunction[] functions)
        {
            if (functions == null || functions.Length == 0)
                return true;

            List<AutowashModbusAction> actions = new List<AutowashModbusAction>();
            for (int index = 0; index < functions.Length; index++)
            {
                actions.Add(new AutowashModbusAction
                {
                    IpAddress = functions[index].ip_address,
                    Slave = functions[index].slave,
                    Coil = functions[index].coil,
                    Active = functions[index].active,
                    Order = functions[index].order,
                    Delay = functions[index].delay
                });
            }

            return ExecuteActions(actions);
        }

        private bool ExecuteActions(List<AutowashModbusAction> actions)
        {
            try
            {
                // Sorts by Order ascending. List.Sort is not stable, so actions with equal Order
                // may run in either relative order.
                actions.Sort(delegate (AutowashModbusAction left, AutowashModbusAction right)
                {
                    return left.Order.CompareTo(right.Order);
                });

                for (int index = 0; index < actions.Count; index++)
                {
                    // The first failed write ends the sequence and returns false. Writes already
                    // made are not undone.
                    if (!Write(actions[index]))
                        return false;

                    // There is no sleep after the last action. Example: delays 0, 200, 300 in
                    // sorted order give a 50 ms sleep after the first, 200 ms after the second and
                    // none after the third, about 250 ms in all.
                    if (index < actions.Count - 1)
                        Thread.Sleep(GetDelay(actions[index].Delay));
                }

                return true;
            }
            catch (Exception ex)
            {
                ReportError("Error Executing Autowash Sequence", ex.ToString());
                return false;
            }
        }

        private bool Write(AutowashModbusAction action)
        {
            try
            {
                // Slave and Coil are cast down to byte and ushort to fit the NModbus call.
                Coils.WriteCoil(action.IpAddress, (byte)action.Slave, (ushort)action.Coil, action.Active);
                return true;
            }
            catch (Exception ex)
            {
                ReportError("Error Writing AutoWash Coil", ex.ToString());
                return false;
            }
        }

        private int GetDelay(int delay)
        {
            if (delay > 0)
                return delay;

            return DefaultDelayMs;
        }

        /// <summary>
        /// Builds a ProgramError tagged with this service's name and the given action, then sends
        /// it with the terminal's day pass.
        /// </summary>
        private void ReportError(string action, string stacktrace)
        {
            ProgramError ProgramError = new ProgramError
            {
                terminal_type = Terminal.terminal_type,
                reported_at = DateTime.Now.ToString(),
                terminal_name = Terminal.name,
                viewmodel = "AutowashModbusService",
                action = action,
                stacktrace = stacktrace
            };
            ErrorReportAPI.PublicCreate(CloudEndpoint, ProgramError, Terminal.day_pass);
        }

    }
}
