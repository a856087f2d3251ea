namespace Ixvazo
{
	/// <summary>
	/// Holds one operation scheduled for a connection and runs it later under the connection's lock.
	/// </summary>
	internal sealed class DeferredOperation
	{
		private const int ActionMe = 2;
		private const int ActionFile = 3;
		private const int ActionConnectionResult = 4;
		private const int ActionDisconnection = 5;
		private const int ActionJ = 6;
		private const int ActionZ = 7;
		private const int ActionHandshakeDone = 8;

		/// <summary>
		/// Only one operation is held at a time; each Queue call overwrites the pending action and
		/// its arguments.
		/// </summary>
		private SecureTcpClient connection;
		private object syncLock;
		private int pendingAction;
		private PgpException error;
		private string endpoint;
		private object state;
		private object data;
		private byte[] fileData;
		private string fileName;
		private string fileKey;
		private string text;
		private bool[] flags;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="connection"> The connection the operations are run on. </param>
		internal DeferredOperation(SecureTcpClient connection)
			{
					this.connection = connection;
					// The connection's own lock is captured so Invoke runs the callback under the
					// same lock the connection uses.
					this.syncLock = connection.SyncLock;
			}

		/// <summary>
		/// Schedules a connection result report.
		/// </summary>
		/// <param name="e"> The exception that will accompany the operation. </param>
		internal void QueueMk(PgpException e)
			{
					this.pendingAction = ActionConnectionResult;
					this.error = e;
			}

		/// <summary>
		/// Schedules an operation for an endpoint.
		/// </summary>
		/// <param name="endpoint"> Endpoint the operation is for. </param>
		/// <param name="e"> The exception that will accompany the operation. </param>
		internal void QueueZ(string endpoint, PgpException e)
			{
					this.pendingAction = ActionZ;
					this.endpoint = endpoint;
					this.error = e;
			}

		/// <summary>
		/// Schedules a disconnection report.
		/// </summary>
		/// <param name="e"> The exception that will accompany the operation. </param>
		internal void QueueMp(PgpException e)
			{
					this.pendingAction = ActionDisconnection;
					this.error = e;
			}

		/// <summary>
		/// Schedules an operation on the given data.
		/// </summary>
		internal void QueueFile(byte[] data, string name, string key, string text, bool[] flags)
			{
					this.pendingAction = ActionFile;
					this.fileData = data;
					this.fileName = name;
					this.fileKey = key;
					this.text = text;
					this.flags = flags;
			}

		/// <summary>
		/// Schedules an operation on the given text.
		/// </summary>
		internal void QueueMe(string text)
			{
					this.pendingAction = ActionMe;
					this.text = text;
			}

		/// <summary>
		/// Schedules an operation with a state and data.
		/// </summary>
		/// <param name="e"> The exception that will accompany the operation. </param>
		internal void QueueJ(PgpException e, object state, object data)
			{
					this.pendingAction = ActionJ;
					this.error = e;
					this.state = state;
					this.data = data;
			}

		/// <summary>
		/// Schedules a handshake completion report.
		/// </summary>
		/// <param name="e"> The exception that will accompany the operation. </param>
		internal void QueueKo(PgpException e)
			{
					this.pendingAction = ActionHandshakeDone;
					this.error = e;
					// Clears state and data so an earlier QueueJ cannot leak its arguments into
					// this report.
					this.state = null;
					this.data = null;
			}

		/// <summary>
		/// Runs the scheduled operation, if any, and clears it.
		/// </summary>
		internal void Invoke()
			{
					lock (this.syncLock)
					{
							// The action is cleared before dispatch so IsIdle reports true during
							// the callback, and a callback that queues a new operation is not
							// wiped out afterwards.
							int tempAction = this.pendingAction;
							this.pendingAction = 0;
							// Argument fields are not cleared, so stale values stay referenced
							// until they are overwritten.
							switch (tempAction)
							{
									case ActionMe:
											this.connection.ForwardMessage(this.text);
											break;
									case ActionFile:
											this.connection.ForwardBlob(this.fileData, this.fileName, this.fileKey, this.text, this.flags);
											break;
									case ActionJ:
											this.connection.OnSslComplete(this.error, this.state, this.data);
											break;
									case ActionHandshakeDone:
											this.connection.OnSslHandshakeDone(this.error);
											break;
									case ActionConnectionResult:
											this.connection.ReportConnectionResult(this.error);
											break;
									case ActionZ:
											this.connection.FirtorleLixionStatus(this.endpoint, this.error);
											break;
									case ActionDisconnection:
											this.connection.ReportDisconnection(this.error);
											break;
							}
							// Runs after every dispatch, including when nothing was pending, while
							// the lock is still held.
							DictionaryHelper.Commit(this.syncLock);
					}
			}

		/// <summary>
		/// Tells whether no operation is scheduled.
		/// </summary>
		/// <returns> Returns true if no operation is pending. </returns>
		internal bool IsIdle()
			{
					// Action code 0 means nothing is pending; no action constant uses 0.
					return this.pendingAction == 0;
			}
	}

}
