/*
 * Reads one message from the device through the protocol, stores it on its ReadMessageTicket, then
 * reports success, abort or error through the base class.
 */
using System;
using WelvaZa.EnviroCom.Engine.TaskTickets;
using WelvaZa.EnviroCom.Comm;

namespace WelvaZa.EnviroCom.Engine.EngineTasks
{
    class ReadMessageTask : EngineTaskBase
    {
        #region c-tor

        internal ReadMessageTask(ReadMessageTicket ticket) : base(ticket)
        {
        }

        #endregion

        public override void Execute()
        {
            try
            {
                // On failure Open has already reported CommPortBusy, so the task simply returns.
                if (!Open())
                {
                    return;
                }

                _protocol.Communication = _communication;
                string message = _protocol.ReadMessage();
                (TaskTicket as ReadMessageTicket).Message = message;
                CloseCommunicationOnCompleted();

                // An abort during the read still stores whatever ReadMessage returned before
                // Aborted is reported.
                if (_taskTicket.IsAborting)
                {
                    this.OnAborted(new CompletedEventArgs(true));
                }
                else
                {
                    this.OnCompleted(new CompletedEventArgs(false));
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
                // A cancellation only closes the channel as for an error. No completion, abort or
                // error notification is raised, so the ticket's state is left unchanged.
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
