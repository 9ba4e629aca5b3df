using System.Diagnostics;
using System.Threading;
using WelvaZa.EnviroCom.Comm;
using WelvaZa.EnviroCom.Engine;
using WelvaZa.EnviroCom.Engine.EngineTasks;
using WelvaZa.EnviroCom.Engine.TaskTickets;
using Xunit;

namespace WelvaZa.EnviroCom.Tests
{
    /// <summary>
    /// The device link as ViewModel joins it: one protocol and one port, a send engine and a read
    /// engine, with FakeCommunication playing the incubator.
    /// </summary>
    public class EngineTests
    {
        private readonly FakeCommunication _device = new FakeCommunication();
        private readonly EnviroComProtocol _protocol = new EnviroComProtocol(new ProtocolConfig());

        private Engine.Engine StartEngine()
        {
            var engine = new Engine.Engine(_protocol, _device, new DataManager());
            engine.TestConnection();
            engine.Start();
            return engine;
        }

        /// <summary>
        /// Subscribes to the ticket's completion; Wait gives its arguments or fails the test.
        /// </summary>
        private class Completion
        {
            private readonly ManualResetEventSlim _done = new ManualResetEventSlim();
            private TaskTicketCompletedEventArgs _args;

            public Completion(TaskTicketBase ticket)
            {
                ticket.ExecutionCompleted += (s, e) => { _args = e; _done.Set(); };
            }

            public TaskTicketCompletedEventArgs Wait(int timeoutMs)
            {
                Assert.True(_done.Wait(timeoutMs), "the ticket did not complete in time");
                return _args;
            }
        }

        private static TaskTicketCompletedEventArgs Run(Engine.Engine engine, TaskTicketBase ticket, int timeoutMs)
        {
            var completion = new Completion(ticket);
            engine.EnqueueTask(ticket);
            return completion.Wait(timeoutMs);
        }

        [Fact]
        public void SendTickets_RunInOrder_WriteLines_AndComplete()
        {
            using (new TestFolder())
            {
                Engine.Engine engine = StartEngine();
                int completedEvents = 0;
                bool errorRaised = false;
                engine.TaskCompleted += (s, e) => Interlocked.Increment(ref completedEvents);
                engine.TaskError += (s, e) => errorRaised = true;
                try
                {
                    var first = new SendMessageTicket(EnviroComProtocol.Commands.Temp, "375");
                    var firstDone = new Completion(first);
                    engine.EnqueueTask(first);
                    var second = new SendMessageTicket(EnviroComProtocol.Commands.TOn, null);
                    TaskTicketCompletedEventArgs e = Run(engine, second, 5000);

                    Assert.Equal(TaskState.Completed, firstDone.Wait(0).TicketResultState);
                    Assert.Equal(TaskState.Completed, e.TicketResultState);
                    Assert.Equal(TaskState.Completed, second.TaskState);
                    Assert.Equal("Temp 375\r\nTOn\r\n", _device.Written);
                    Assert.Equal(2, completedEvents);
                    Assert.False(errorRaised);
                }
                finally
                {
                    engine.Stop();
                }
            }
        }

        /// <summary>
        /// Lines come in pieces and several at once; a read pending on the read engine does not
        /// hold up the send engine on the same protocol.
        /// </summary>
        [Fact]
        public void ReadTickets_ReturnDeviceLines_WhileSendsGoOut()
        {
            using (new TestFolder())
            {
                Engine.Engine readEngine = StartEngine();
                Engine.Engine sendEngine = StartEngine();
                try
                {
                    _device.Enqueue("37.0 2:0");
                    _device.Enqueue("5 36.8\r\n25.0 0:10 24.9\r\n");
                    var first = new ReadMessageTicket();
                    Assert.Equal(TaskState.Completed, Run(readEngine, first, 5000).TicketResultState);
                    Assert.Equal("37.0 2:05 36.8", first.Message);
                    var second = new ReadMessageTicket();
                    Run(readEngine, second, 5000);
                    Assert.Equal("25.0 0:10 24.9", second.Message);

                    var pending = new ReadMessageTicket();
                    var pendingDone = new Completion(pending);
                    readEngine.EnqueueTask(pending);
                    Thread.Sleep(100);
                    var send = new SendMessageTicket(EnviroComProtocol.Commands.CalRD, null);
                    Assert.Equal(TaskState.Completed, Run(sendEngine, send, 2000).TicketResultState);
                    Assert.Equal(TaskState.Running, pending.TaskState);

                    _device.Enqueue("1 2 3 4 5 6 7 8 9 10 11 12 13 14 15 16 17\r\n");
                    Assert.Equal(TaskState.Completed, pendingDone.Wait(5000).TicketResultState);
                    Assert.Equal("1 2 3 4 5 6 7 8 9 10 11 12 13 14 15 16 17", pending.Message);
                }
                finally
                {
                    readEngine.Stop();
                    sendEngine.Stop();
                }
            }
        }

        /// <summary>
        /// Stop ends a pending read at once, and a read on a new engine is not cancelled by it.
        /// </summary>
        [Fact]
        public void Stop_EndsPendingRead_AndNextReadStartsAfresh()
        {
            using (new TestFolder())
            {
                Engine.Engine engine = StartEngine();
                var pending = new ReadMessageTicket();
                engine.EnqueueTask(pending);
                Thread.Sleep(200);
                Stopwatch watch = Stopwatch.StartNew();
                engine.Stop();
                Assert.True(watch.ElapsedMilliseconds < 1000, "Stop waited for the read timeout");
                Assert.True(pending.IsAborting);

                engine = StartEngine();
                try
                {
                    _device.Enqueue("37.0 0:00 36.9\r\n");
                    var next = new ReadMessageTicket();
                    Assert.Equal(TaskState.Completed, Run(engine, next, 5000).TicketResultState);
                    Assert.Equal("37.0 0:00 36.9", next.Message);
                }
                finally
                {
                    engine.Stop();
                }
            }
        }

        /// <summary>
        /// Settings still going out when Stop comes do not hold back the stop commands queued
        /// after them.
        /// </summary>
        [Fact]
        public void Stop_SendsTicketsAlreadyQueued_InOrder()
        {
            using (new TestFolder())
            {
                Engine.Engine engine = StartEngine();
                engine.EnqueueTask(new SendMessageTicket(EnviroComProtocol.Commands.Temp, "375"));
                engine.EnqueueTask(new SendMessageTicket(EnviroComProtocol.Commands.TOff, null));
                engine.EnqueueTask(new SendMessageTicket(EnviroComProtocol.Commands.Off, null));
                engine.Stop();
                Assert.Equal("Temp 375\r\nTOff\r\nOff\r\n", _device.Written);
            }
        }

        [Fact]
        public void PortThatCannotOpen_FailsTicketWithCommPortBusy()
        {
            using (new TestFolder())
            {
                _device.OpenFails = true;
                var engine = new Engine.Engine(_protocol, _device, new DataManager());
                Assert.False(engine.TestConnection());
                EngineError reported = EngineError.NoError;
                engine.TaskError += (s, e) => reported = e.EngineError;
                engine.Start();
                try
                {
                    var ticket = new SendMessageTicket(EnviroComProtocol.Commands.TOn, null);
                    TaskTicketCompletedEventArgs e = Run(engine, ticket, 15000);
                    Assert.Equal(TaskState.Failed, ticket.TaskState);
                    Assert.Equal(EngineError.CommPortBusy, e.EngineError);
                    Assert.Equal(EngineError.CommPortBusy, reported);
                    Assert.Equal("", _device.Written);
                }
                finally
                {
                    engine.Stop();
                }
            }
        }

        [Fact]
        public void ReadWithoutAnswer_FailsWithNoResponse()
        {
            using (new TestFolder())
            {
                Engine.Engine engine = StartEngine();
                try
                {
                    var ticket = new ReadMessageTicket();
                    TaskTicketCompletedEventArgs e = Run(engine, ticket, 10000);
                    Assert.Equal(TaskState.Failed, e.TicketResultState);
                    Assert.Equal(EngineError.NoResponse, e.EngineError);
                    Assert.Null(ticket.Message);
                }
                finally
                {
                    engine.Stop();
                }
            }
        }
    }
}
