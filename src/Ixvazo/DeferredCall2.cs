/*
 * Holds at most one pending call to an FtpClientSession and runs it later. Each Schedule method
 * stores that call's arguments in fields and sets _state to the kind of call. Execute reads and
 * clears _state, dispatches to the matching session method, then calls DictionaryHelper.Commit on
 * the owner. IsIdle reports whether a call is still waiting.
 */
#pragma warning disable 1591


namespace Ixvazo {
    /** <summary>提供 FTP 的可回复事件处理函数的代理。</summary> */
    internal sealed class DeferredCall2 {
        /// <summary>
        /// Kinds of pending call held in _state; IDLE (0) means nothing is pending, which both
        /// IsIdle and the reset in Execute rely on.
        /// </summary>
        private const int IDLE = 0;
        private const int FORWARD_LIMIT = 1;
        private const int DIR_ENTRY = 2;
        private const int DATA_BLOCK = 3;
        private const int FORWARD_COUNT = 4;
        private FtpClientSession _session;
        private object _owner;
        private int _state;
        private int _handle;
        private bool _isDir;
        private long _size;
        private long _restart;
        private string _remote_name = "";
        private string _local_name = "";
        private byte[] _buf = SecurityProvider.EmptyBytes;
        private string _pwd = "";
        internal DeferredCall2(FtpClientSession session, object owner) {
            this._session = session;
            this._owner = owner;
        }
        internal void Execute() {
            int state = this._state;
            // Clearing before dispatch means a Schedule made from inside the dispatched session
            // method stays pending instead of being wiped afterward.
            this._state = 0;
            switch (state) {
                case FORWARD_LIMIT: this._session.ForwardLimit(this._handle); break;
                case DIR_ENTRY: this._session.AddDirEntry(this._remote_name, this._local_name, this._isDir, this._size, this._pwd); break;
                case DATA_BLOCK: this._session.OnDataBlock(this._handle, this._restart, this._buf); break;
                case FORWARD_COUNT: this._session.ForwardCount(this._handle); break;
            }
            // Runs even when the state was IDLE, so Execute on an idle object still commits the
            // owner.
            DictionaryHelper.Commit(this._owner);
        }
        internal bool IsIdle() {
            return this._state == 0;
        }
        internal void ScheduleGb(int handle) {
            // A second Schedule before Execute replaces the pending kind; _handle is shared by the
            // three handle-based kinds, so only the latest value survives.
            this._handle = handle;
            this._state = FORWARD_LIMIT;
        }
        internal void ScheduleSend(string remote_name, string local_name, bool isDir, long size, string pwd) {
            this._remote_name = remote_name;
            this._local_name = local_name;
            this._isDir = isDir;
            this._size = size;
            this._pwd = pwd;
            this._state = DIR_ENTRY;
        }
        internal void ScheduleWrite(int handle, long restart, byte[] buf) {
            this._handle = handle;
            this._restart = restart;
            this._buf = buf;
            this._state = DATA_BLOCK;
        }
        internal void ScheduleFlush(int handle) {
            this._handle = handle;
            this._state = FORWARD_COUNT;
        }
    }
}
