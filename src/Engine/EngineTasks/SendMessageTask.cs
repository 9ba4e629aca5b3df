/*
 * Sends the message held by its SendMessageTicket through the protocol, then reports success,
 * abort or error through the base class.
 */
using System;
using WelvaZa.EnviroCom.Engine.TaskTickets;
using WelvaZa.EnviroCom.Comm;

namespace WelvaZa.EnviroCom.Engine.EngineTasks
{
    class SendMessageTask : EngineTaskBase
    {

        #region c-tor

        internal SendMessageTask(SendMessageTicket ticket) : base(ticket)
        {
        }

        #endregion

        public override void Execute()
        {
            try
            {
                if (!Open())
                {
                    return;
                }

                // The channel is handed to the protocol after Open has succeeded and before the
                // send.
                _protocol.Communication = _communication;
                _protocol.SendMessage((TaskTicket as SendMessageTicket).Message);
                CloseCommunicationOnCompleted();

                if (!_taskTicket.IsAborting)
                {
                    // On success the task waits 500 ms after the close step and before Completed
                    // is raised; the abort path reports at once.
                    System.Threading.Thread.Sleep(500);
                    this.OnCompleted(new CompletedEventArgs(false));
                }
                else
                {
                    this.OnAborted(new CompletedEventArgs(true));
                }
            }
            catch (EnviroComException e)
            {
                CloseCommunicationOnError();
                EngineError engError = TranslateProtocolErrorToEngineError(e.Error);
                this.OnError(new ErrorEventArgs() { EngineError = engError });
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                // Cancellation closes the channel per the error options but raises no
                // notification, so the ticket keeps its current state and its completion callback
                // does not fire.
                CloseCommunicationOnError();
            }
            catch (Exception ex)
            {
                CloseCommunicationOnError();
                this.OnError(new ErrorEventArgs() { InternalException = ex, EngineError = EngineError.UnknowError });
            }
        }
    }
}
