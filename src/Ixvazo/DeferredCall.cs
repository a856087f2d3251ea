/*
 * Holds at most one staged callback into an AmqpConnection and runs it later under the
 * connection's own lock. A Stage method records the action kind and its arguments in fields.
 * Dispatch then takes syncLock, reads and clears the action, calls the matching connection method
 * and signals the same lock. Staging again before Dispatch replaces the earlier call, and fields a
 * stage does not set keep their earlier values.
 */
namespace Ixvazo
{
    // Wrapper around a deferred AMQP link handling call.
    //
    internal sealed class DeferredCall
    {
        private const int ActionAttach = 1;
        private const int ActionTransfer = 2;
        private const int ActionFlow = 3;
        private const int ActionDispose = 4;
        private const int ActionDetach = 5;
        private AmqpConnection connection;
        /// <summary>
        /// Taken from the connection, so Dispatch runs serialized with any other code that locks
        /// the same object.
        /// </summary>
        private object syncLock;

        /// <summary>
        /// Zero means nothing is staged; values 1 to 5 match the Action constants and the cases in
        /// Dispatch.
        /// </summary>
        private int pendingAction = 0;
        private string firstArgument;
        private string secondArgument;
        private string thirdArgument;
        private int[] numbers;
        private int firstNumber;
        private int secondNumber;
        private int flowCode;
        private string flowText;

        internal DeferredCall(AmqpConnection instance)
        {
            connection = instance;
            syncLock = instance.SyncLock;
        }

        // Stage an attach handle call.
        //
        internal void StageAttach(string channel, string x, string y, int[] i)
        {
            pendingAction = DeferredCall.ActionAttach;
            firstArgument = channel;
            secondArgument = x;
            thirdArgument = y;
            numbers = i;
        }

        // Stage a transfer handle call.
        //
        internal void StageTransfer(string channel, string x, string y, int i, int j)
        {
            pendingAction = DeferredCall.ActionTransfer;
            firstArgument = channel;
            secondArgument = x;
            thirdArgument = y;
            firstNumber = i;
            secondNumber = j;
        }

        // Stage a flow handle call.
        //
        internal void StageFlow(int code, string text)
        {
            pendingAction = DeferredCall.ActionFlow;
            flowCode = code;
            flowText = text;
        }

        // Stage a dispose handle call.
        //
        internal void StageDispose(string description)
        {
            pendingAction = DeferredCall.ActionDispose;
            // Only secondArgument is set, and Dispatch passes just that field to FireLinkNotification.
            secondArgument = description;
        }

        // Stage a detach handle call.
        //
        internal void StageDetach(string channel, string x, string y)
        {
            pendingAction = DeferredCall.ActionDetach;
            firstArgument = channel;
            secondArgument = x;
            thirdArgument = y;
        }

        // Invoke the staged method.
        //
        internal void Dispatch()
        {
            lock (syncLock)
            {
                int action = pendingAction;
                // Cleared before the call, so a callback that throws is not run again by a later
                // Dispatch. A callback that stages a new action keeps that action pending after
                // this Dispatch returns.
                pendingAction = 0;
                switch (action)
                {
                    case 1:
                        connection.FireMessageIn(firstArgument, secondArgument, this.thirdArgument, numbers);
                        break;
                    case 2:
                        connection.FireDisposition(firstArgument, secondArgument, thirdArgument, firstNumber, secondNumber);
                        break;
                    case 3:
                        connection.WriteTokenCode(flowCode, flowText);
                        break;
                    case 4:
                        connection.FireLinkNotification(secondArgument);
                        break;
                    case 5:
                        connection.FireMessageOut(firstArgument, secondArgument, thirdArgument);
                        break;
                }
                // Called after the callback, so waiters on syncLock that recheck IsIdle see the
                // staged call already finished.
                DictionaryHelper.PulseAll(syncLock);
            }
        }

        // Check if the instance is available (i.e., has no pending action).
        //
        internal bool IsIdle()
        {
            // Read without taking syncLock.
            return pendingAction == 0;
        }
    }
}
