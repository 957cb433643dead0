/*
 * These tests drive Coils, ModbusService and AutowashModbusService against RelayBoard instances on
 * loopback addresses. Each test uses its own address. They check the board's live coil state and
 * its timestamped Writes log for order and timing. Failures that the services report instead of
 * throwing are read back from the BackOfficeServer's "program-error" records.
 */
using System;
using System.Linq;
using WelsaTro.CallModbus;
using WelsaTro.Stubs.BackOffice;
using WelsaTro.Stubs.Devices;
using WelsaTro.Types;
using Xunit;

namespace WelsaTro.Tests
{
    // Jobs 20-22 against relay board stand-ins; 127.0.0.9 has no board.
    public class RelayTests
    {
        [Fact]
        public void CoilsAreWrittenAndReadBack()
        {
            using RelayBoard board = new RelayBoard("127.0.0.2");
            Coils.WriteCoil("127.0.0.2", 1, 3, true);
            Coils.WriteCoil("127.0.0.2", 1, 5, true);
            // Only coils 3 and 5 were set, so a nine-coil read from 0 has true at indices 3 and 5
            // and false everywhere else.
            Assert.Equal(new[] { false, false, false, true, false, true, false, false, false }, Coils.ReadCoils("127.0.0.2", 1, 0, 9));
            Coils.WriteCoil("127.0.0.2", 1, 3, false);
            // Coil 3 is off again and coil 5 is still on, so discrete inputs 4 and 5 are expected
            // to mirror the coils as false, true.
            Assert.Equal(new[] { false, true }, Coils.ReadDiscreteInputs("127.0.0.2", 1, 4, 2));
            // Reads that fail yield an empty array, whether the range runs past the board or
            // nothing answers at the address. Writes that fail throw, as the next two asserts
            // show.
            Assert.Empty(Coils.ReadCoils("127.0.0.2", 1, 250, 10));
            Assert.Empty(Coils.ReadCoils("127.0.0.9", 1, 0, 1));
            Assert.ThrowsAny<Exception>(() => Coils.WriteCoil("127.0.0.2", 1, 300, true));
            Assert.ThrowsAny<Exception>(() => Coils.WriteCoil("127.0.0.9", 1, 0, true));
        }

        [Fact]
        public void WashServiceSwitchesCoilsOnInOrderAndOffInReverse()
        {
            using BackOfficeServer office = BackOffice.Start();
            using RelayBoard board = new RelayBoard("127.0.0.3");
            WashFunction pump = new WashFunction { name = "pump", network_address = "127.0.0.3", slave_id = 1, coil_number = 0, duration = 400 };
            WashFunction valve = new WashFunction { name = "valve", network_address = "127.0.0.3", slave_id = 1, coil_number = 1, duration = 400 };
            Service soap = new Service { name = "Soap", Wash_Functions = new[] { pump, valve } };
            ModbusService service = new ModbusService(office.Address, BackOffice.Bay);

            Assert.True(service.StartService(soap));
            TestEnvironment.WaitFor(() => board.Coil(0) && board.Coil(1));
            RelayBoard.CoilWrite[] on = board.Writes;
            Assert.Equal(new ushort[] { 0, 1 }, on.Select(w => w.Coil));
            Assert.True(on[1].Time - on[0].Time >= TimeSpan.FromMilliseconds(300));

            Assert.True(service.StopService(soap));
            TestEnvironment.WaitFor(() => !board.Coil(0) && !board.Coil(1));
            // Skip(2) passes over the two switch-on writes, so the switch-offs must come in
            // reverse order: valve (1), then pump (0).
            Assert.Equal(new ushort[] { 1, 0 }, board.Writes.Skip(2).Select(w => w.Coil));

            Assert.True(service.StartService(soap));
            TestEnvironment.WaitFor(() => board.Coil(0) && board.Coil(1));
            // The second coil's write may still be on its way to ActiveCoils, so Stop All is pressed
            // until both coils read off.
            TestEnvironment.WaitFor(() => { service.StopAllService(); return !board.Coil(0) && !board.Coil(1); });
            // A service with no wash functions is refused with false.
            Assert.False(service.StartService(new Service { name = "Empty" }));

            // The static Write is expected to finish before it returns, so the coil is checked
            // directly, with no WaitFor.
            ModbusService.Write(valve, true, office.Address, BackOffice.Bay);
            Assert.True(board.Coil(1));
            // A write to an address with no board does not throw. It leaves a program-error record
            // that names the action and the terminal.
            ModbusService.Write(new WashFunction { network_address = "127.0.0.9", coil_number = 1 }, true, office.Address, BackOffice.Bay);
            Assert.Contains(office.Records("program-error"), e => (string)e["action"] == "Error Writing To Coils" && (string)e["terminal_name"] == "Bay 1");

            // A duration of 0 must still switch the coil on.
            WashFunction instant = new WashFunction { name = "instant", network_address = "127.0.0.3", slave_id = 1, coil_number = 2, duration = 0 };
            Assert.True(service.StartService(new Service { name = "Instant", Wash_Functions = new[] { instant } }));
            TestEnvironment.WaitFor(() => board.Coil(2));
        }

        [Fact]
        public void AutowashStepsRunInOrderWithDelaysAndStopAtAFailedWrite()
        {
            using BackOfficeServer office = BackOffice.Start();
            using RelayBoard board = new RelayBoard("127.0.0.4");
            AutowashModbusService autowash = new AutowashModbusService(office.Address, BackOffice.Bay);
            // The steps are listed out of order, so the order field alone decides the sequence.
            // That gives coil 10 on (delay 300), then coil 11 on, then coil 10 off.
            SpecialPackage package = new SpecialPackage
            {
                autowash_functions = new[]
                {
                    new AutowashFunction { ip_address = "127.0.0.4", slave = 1, coil = 11, active = true, order = 2, delay = 0 },
                    new AutowashFunction { ip_address = "127.0.0.4", slave = 1, coil = 10, active = true, order = 1, delay = 300 },
                    new AutowashFunction { ip_address = "127.0.0.4", slave = 1, coil = 10, active = false, order = 3 },
                }
            };
            // ExecutePackage returns only after all three writes, so board.Writes can be read at
            // once.
            Assert.True(autowash.ExecutePackage(package));
            RelayBoard.CoilWrite[] writes = board.Writes;
            Assert.Equal(new[] { (10, true), (11, true), (10, false) }, writes.Select(w => ((int)w.Coil, w.On)));
            // The 300 ms delay on step 1 must fall between the first and second writes. The 290 ms
            // bound allows 10 ms of timer slack.
            Assert.True(writes[1].Time - writes[0].Time >= TimeSpan.FromMilliseconds(290));
            // Step 2 has a delay of 0, yet the test still expects at least 45 ms before the next
            // write.
            Assert.True(writes[2].Time - writes[1].Time >= TimeSpan.FromMilliseconds(45));

            Assert.True(autowash.ExecuteGateFunctions(new[] { new GateFunction { ip_address = "127.0.0.4", slave = 1, coil = 20, active = true, order = 1 } }));
            Assert.True(board.Coil(20));
            // A null list of gate functions counts as success.
            Assert.True(autowash.ExecuteGateFunctions(null));

            // The second step targets an address with no board, so the run returns false at that
            // step.
            Assert.False(autowash.ExecuteAutowashFunctions(new[]
            {
                new AutowashFunction { ip_address = "127.0.0.4", slave = 1, coil = 12, active = true, order = 1 },
                new AutowashFunction { ip_address = "127.0.0.9", slave = 1, coil = 12, active = true, order = 2 },
                new AutowashFunction { ip_address = "127.0.0.4", slave = 1, coil = 13, active = true, order = 3 },
            }));
            // The step before the failure stays applied, and the step after it (coil 13) is never
            // written.
            Assert.True(board.Coil(12));
            Assert.False(board.Coil(13));
            Assert.Contains(office.Records("program-error"), e => (string)e["action"] == "Error Writing AutoWash Coil");
        }
    }
}
