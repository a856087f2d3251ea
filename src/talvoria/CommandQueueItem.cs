namespace talvoria {
	/// <summary>
	/// This class contains the information for a protocol
	/// command. It's part of a thread-safe queue. Each item
	/// in the queue contains a command without any parameters,
	/// a command with string parameters, or a command with
	/// byte array parameters. The command type indicates which
	/// it is.
	/// </summary>
	internal sealed class CommandQueueItem {
		/// <summary>
		/// Constants identifying the command in this item
		/// </summary>
		private const int CommandNone = 0;
		private const int CommandDisposition = 1;
		private const int CommandFileName = 2;
		private const int CommandFileData = 3;
		private const int CommandError = 4;

		/// <summary>
		/// Reference the underlying protocol object
		/// </summary>
		private imU protocol;
		/// <summary>
		/// Optional data structure to refer to from process command
		/// </summary>
		private object context;
		/// <summary>
		/// One of the command types above
		/// </summary>
		private int command;
		/// <summary>
		/// Option int parameter
		/// </summary>
		private int intParam;
		/// <summary>
		/// Parameter for the file name packet
		/// </summary>
		private bool hasSize;
		/// <summary>
		/// Parameter for the file name packet
		/// </summary>
		private long fileSize;
		/// <summary>
		/// Parameter for the file data packet
		/// </summary>
		private long offset;
		/// <summary>
		/// Parameter for the file name packet
		/// </summary>
		private string fileName = "";
		/// <summary>
		/// Parameter for the file name packet
		/// </summary>
		private string flags = "";
		/// <summary>
		/// Parameter for the file name packet
		/// </summary>
		private string time = "";
		/// <summary>
		/// Parameter for the file data packet
		/// </summary>
		private byte[] data = RHH.kzw;

		/// <summary>
		/// Only constructor.
		/// </summary>
		/// <param name="protocol">The protocol instance</param>
		/// <param name="msgth">Optional data for process command</param>
		internal CommandQueueItem(imU protocol, object msgth) {
			this.protocol = protocol;
			this.context = msgth;
		}

		/// <summary>
		/// Process the command in this item.
		/// </summary>
		internal void Process() {
			// Clear the command
			int ord = command;
			// The command is copied and cleared before the protocol call, so IsEmpty reports true
			// while the command runs. The switch works only from the saved copy.
			command = CommandNone;
			// Select and call the appropriate command
			switch (ord) {
			// An empty item, or one with an unknown command value, calls nothing here but still
			// signals completion below.
			case CommandDisposition:
				protocol.CE(intParam);
				break;
			case CommandFileName:
				protocol.o(fileName, flags, hasSize, fileSize, this.time);
				break;
			case CommandFileData:
				// intParam holds the disposition for file data and disposition commands and the
				// error code for error commands. Only the value for the current command is used.
				protocol.El(intParam, offset, data);
				break;
			case CommandError:
				protocol.Cr(intParam);
				break;
			}

			//Let others know we are done processing the command
			RBR.s(context);
		}

		/// <summary>
		/// Return true if there's no command in this item.
		/// Use this method for testing this queue item
		/// before adding a command to it from the UI thread.
		/// </summary>
		internal bool IsEmpty() {
			// A cleared item can take a new command, so only test this before setting one.
			return (command == CommandNone);
		}

		/// <summary>
		/// Set a command with a disposition in this item.
		/// Call this from the UI thread to queue the command.
		/// </summary>
		internal void SetDisposition(int disposition) {
			this.intParam = disposition;
			// Each setter assigns the command last, after its parameters are stored.
			command = CommandDisposition;
		}

		/// <summary>
		/// Set a file name packet command in this item.
		/// Call this from the UI thread to queue the command.
		/// </summary>
		internal void SetFileName(string name, string flags,
			bool hasSize, long fileSize, string time) {
			fileName = name;
			this.flags = flags;
			this.hasSize = hasSize;
			this.fileSize = fileSize;
			this.time = time;
			// Set last so the file name parameters are all in place once the item stops being
			// empty.
			command = CommandFileName;
		}

		/// <summary>
		/// Set a file data packet command in this item.
		/// Call this from the UI thread to queue the command.
		/// </summary>
		internal void SetFileData(int disposition, long offset, byte[] data) {
			this.intParam = disposition;
			this.offset = offset;
			this.data = data;
			// The data array is stored by reference, so its contents are read when the command is
			// processed.
			command = CommandFileData;
		}

		/// <summary>
		/// Set an error command in this item.
		/// Call this from the UI thread to queue the command.
		/// </summary>
		internal void SetError(int error) {
			this.intParam = error;
			// Set last so the error code is stored before the item stops being empty.
			command = CommandError;
		}
	}
}
