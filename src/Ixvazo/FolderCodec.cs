/*
 * Connects the coders of one folder into a graph through stream bindings and runs them to encode
 * or decode. Each binding gets a TempBackedStream that is one coder's output and another coder's
 * input. Coders with no bound input are sources, and those with no bound output are sinks. order
 * lists the coders layer by layer from the sources. Encode and Decode both prepare, execute in
 * that order, merge extra outputs into the first, and close the temporary streams.
 */
namespace Ixvazo;

using System;

sealed class FolderCodec{
	private CoderMethodList coders= new CoderMethodList();
	private CoderInfoList tempStreams= new CoderInfoList();
	private CodecList bindings= new CodecList();
	private UInt64List unpackSizes= new UInt64List();
	private IntList order= new IntList();
	private OutStreamList outStreams= new OutStreamList();
	private IReadableStream defaultInStream;
	private string tempPath="";
	public void AddCoder(CoderBase c){
		this.coders.AddItem(c);
	}
	/// <summary>
	/// Arguments are output coder, output index, input coder, input index.
	/// </summary>
	public void AddBinding(int c, int d, int e, int f) {
		this.bindings.AddItem(new StreamBinding(c, d, e, f));
	}

	/// <summary>
	/// With no bindings, coders are chained 0 to 1 to 2 through stream 0.
	/// </summary>
	public void ConnectStreams() {
		if (this.bindings.GetCount() == 0) {
			BindSequentially();
		}
		for (int i = 0; i < bindings.GetCount(); i++) {
			StreamBinding localBinding = this.bindings.GetCodec(i);
			TempBackedStream localStream = new TempBackedStream(this.tempPath);
			this.coders.GetMethod(localBinding.OutCoder).SetOutStream(localBinding.OutIndex, localStream);
			this.coders.GetMethod(localBinding.InCoder).SetInStream(localBinding.InIndex, localStream);
			this.tempStreams.AddItem(localStream);
		}
		// The external input goes to input 0 of the first source coder.
		if (this.defaultInStream != null) {
			IntList j=GetSourceCoders();
			if(j.GetCount() > 0){
				this.coders.GetMethod(j.GetAt(0)).SetInStream(0, this.defaultInStream);
			}
		}
		// When destination streams exist, the first unbound output goes to outStreams[0]. Each
		// further unbound output gets a new temporary stream, appended to outStreams for
		// MergeOutputs to copy later.
		if (this.outStreams.GetCount() > 0) {
			bool k=false;
			for (int n = 0; n < this.coders.GetCount(); n++) {
				CoderBase i1 = this.coders.GetMethod(n);
				for (int i2 = 0; i2 < i1.OutStreamCount(); i2++) {
					if (FindBinding(n, i2) == null){
						IWritableStream localFjt = null;
						if (!k) {
							localFjt = this.outStreams.GetOutStream(0);
							i1.SetOutStream(i2, localFjt);
							k = true;
						}else {
							localFjt = new TempBackedStream(this.tempPath);
							this.tempStreams.AddItem((TempBackedStream)localFjt);
							i1.SetOutStream(i2, localFjt);
							this.outStreams.AddItem(localFjt);
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// MergeOutputs and the finally blocks both call this. TempBackedStream.Close skips file
	/// deletion once its file is null.
	/// </summary>
	public void CloseTempStreams() {
		for (int i = 0; i < this.tempStreams.GetCount(); i++) {
			TempBackedStream localStream = this.tempStreams.GetCoderInfo(i);
			if (localStream != null) {
				localStream.Close();
			}
		}
	}
	/// <summary>
	/// order starts with the sources, then adds each layer of coders fed by the previous layer; a
	/// chain 0 to 1 to 2 gives [0, 1, 2]. It stops at the first empty layer.
	/// </summary>
	public void PrepareCoders(){
		ConnectStreams();
		IntList localFUm = GetSourceCoders();
		order.AddAll(localFUm);
		for (IntList tempObject = localFUm; (tempObject != null) && (tempObject.GetCount() > 0); tempObject = GetNextCoders(tempObject)) {
			IntList localObject = GetNextCoders(tempObject);
			order.AddAll(localObject);
		}
	}
	public void Reset() {
		this.coders.Clear();
		this.tempStreams.Clear();
		this.bindings.Clear();
		this.order.Reset();
		this.unpackSizes.Clear();
	}
	/// <summary>
	/// Coders come from the folder but its bindings do not, so only bindings already on this
	/// instance, or the sequential chain, link them. Packed streams are bound to the sources, the
	/// destination to the single sink, and the folder's unpack sizes to the outputs before anything
	/// runs.
	/// </summary>
	public void Decode(Folder c, StreamList d, RandomAccessFile e, IWritableStream f) {
		RandomAccessFile i=e;
		this.coders.AddRange(c.Methods);
		PrepareCoders();
		BindPackedStreams(c, d, i);
		SetDestination(f);
		ApplyUnpackSizes(c.UnpackSizes);
		try {
			ExecuteCoders();
			MergeOutputs();
			return;
		}catch(EntryAbortException k) {
			throw k;
		}catch(Exception n) {
			if (c.IsAesEncrypted()) {
				throw new PgpException(105, "The password is missing or incorrect.");
			}
			throw new PgpException(n);
		}finally {
			CloseTempStreams();
		}
	}
	/// <summary>
	/// n coders give n-1 bindings, and one coder gives none.
	/// </summary>
	void BindSequentially(){
		for (int i = 0; i < coders.GetCount() - 1; i++){
			AddBinding(i, 0, i+1, 0);
		}
	}
	private StreamBinding FindBinding(int c, int d) {
		for (int i = 0; i < this.bindings.GetCount(); i++) {
			StreamBinding j=this.bindings.GetCodec(i);
			if ((j.OutCoder == c) && (j.OutIndex == d)) {
				return j;
			}
		}
		return null;
	}
	/// <summary>
	/// Returns the distinct coders fed by any coder in c, in first-seen order.
	/// </summary>
	private IntList GetNextCoders(IntList c) {
		IntList localFUm1 = new IntList();
		for (int i = 0; i < c.GetCount(); i++) {
			int j = c.GetAt(i);
			IntList localFUm2 = GetOutputCoders(j);
			for (int k = 0; k < localFUm2.GetCount(); k++) {
				if (!localFUm1.Contains(localFUm2.GetAt(k))) {
					localFUm1.AddItem(localFUm2.GetAt(k));
				}
			}
		}
		return localFUm1;
	}
	private IntList GetSourceCoders() {
		IntList localFUm = new IntList();
		for (int i = 0; i < this.coders.GetCount(); i++) {
			if (GetInputCoders(i).GetCount() == 0) {
				localFUm.AddItem(i);
			}
		}
		return localFUm;
	}
	private IntList GetSinkCoders() {
		IntList localFUm = new IntList();
		for (int i = 0; i < this.coders.GetCount(); i++) {
			if (GetOutputCoders(i).GetCount() == 0) {
				localFUm.AddItem(i);
			}
		}
		return localFUm;
	}
	private IntList GetInputCoders(int c) {
		IntList localFUm = new IntList();
		for (int i = 0; i < this.bindings.GetCount(); i++) {
			if (this.bindings.GetCodec(i).InCoder == c) {
				localFUm.AddItem(this.bindings.GetCodec(i).OutCoder);
			}
		}
		return localFUm;
	}
	private IntList GetOutputCoders(int c) {
		IntList localFUm = new IntList();
		for (int i = 0; i < this.bindings.GetCount(); i++) {
			if (this.bindings.GetCodec(i).OutCoder == c) {
				localFUm.AddItem(this.bindings.GetCodec(i).InCoder);
			}
		}
		return localFUm;
	}
	/// <summary>
	/// After each coder runs, its outputs are checked. For each of its inputs, GetReadPosition
	/// (bytes written, for a TempBackedStream) is appended to unpackSizes.
	/// </summary>
	private void ExecuteCoders(){
		for (int i = 0; i < this.order.GetCount(); i++) {
			CoderBase localFoS = this.coders.GetMethod(this.order.GetAt(i));
			localFoS.Execute();
			localFoS.ValidateOutputs();
			long l1 = 0L;
			for (int j = 0; j < localFoS.GetInfo().NumInStreams; j++) {
				l1 = localFoS.GetInStream(j).GetReadPosition();
				this.unpackSizes.Add(l1);
			}
		}
	}
	/// <summary>
	/// Outputs 1 and later are temporary streams. Their contents are appended to output 0 in order,
	/// and each is closed.
	/// </summary>
	private void MergeOutputs() {
		if (this.outStreams.GetCount() > 1) {
			IWritableStream localFjt = this.outStreams.GetOutStream(0);
			for (int i = 1; i < this.outStreams.GetCount(); i++) {
				TempBackedStream localStream = (TempBackedStream)this.outStreams.GetOutStream(i);
				CopyStream(localStream, localFjt);
				localStream.Close();
			}
		}
		CloseTempStreams();
	}
	private static void CopyStream(TempBackedStream c, IWritableStream d) {
		byte[] arrayOfByte = new byte[4096];
		while (true) {
			int i = c.Read(arrayOfByte, 0, arrayOfByte.Length);
			if (i <= 0) {
				break;
			}
			d.Write(arrayOfByte, 0, i);
		}
	}
	/// <summary>
	/// Exactly one sink is required, and its output 0 becomes the destination.
	/// </summary>
	private void SetDestination(IWritableStream c) {
		IntList localFUm = GetSinkCoders();
		if (localFUm.GetCount() != 1) {
			throw new PgpException("Destination coder is not unique.");
		}
		this.coders.GetMethod(localFUm.GetAt(0)).SetOutStream(0, c);
	}
	/// <summary>
	/// Packed stream indexes are used in order across all inputs of all sources. A source with two
	/// inputs takes the first two PackedStreams entries, and the next source takes the third.
	/// </summary>
	private void BindPackedStreams(Folder c, StreamList d, RandomAccessFile e) {
		IntList localFUm = GetSourceCoders();
		int i = 0;
		for (int j = 0; j < localFUm.GetCount(); j++) {
			CoderBase k = this.coders.GetMethod(localFUm.GetAt(j));
			CoderInfo m = k.GetInfo();
			for (int n = 0; n < m.NumInStreams; n++) {
				PackedStreamInfo localFUD = d.Get(c.PackedStreams.GetAt(i));
			    i++;
			    BindingInStream localFjm = new BindingInStream(e, localFUD.Offset, localFUD.Size);
			    k.SetInStream(n, localFjm);
			    localFjm.H(m.NumInStreams == 1);
			}
		}
	}
	private void SetCoderInStream(int c, int d, IReadableStream e) {
		this.coders.GetMethod(c).SetInStream(d, e);
	}
	private void AddOutStream(IWritableStream c) {
		this.outStreams.AddItem(c);
	}
	/// <summary>
	/// CRC and size come from each output's running CRC and written-byte count.
	/// </summary>
	private StreamList BuildPackedStreams() {
		StreamList localFUS = new StreamList();
		for (int i = 0; i < this.outStreams.GetCount(); i++) {
			IWritableStream localFjt = this.outStreams.GetOutStream(i);
			PackedStreamInfo localFUD = new PackedStreamInfo();
			localFUD.Crc = localFjt.ReadWriteCode();
			localFUD.Size = localFjt.GetReadPosition();
			localFUS.AddItem(localFUD);
		}
		return localFUS;
	}
	private void LoadCoders(Folder c) {
		CoderMethodList localFUU = c.Methods;
		for (int i = 0; i < localFUU.GetCount(); i++) {
			AddCoder(localFUU.GetMethod(i));
		}
		if (c.Codecs != null) {
			this.bindings.AddRange((IListSink)c.Codecs);
		}
	}
	/// <summary>
	/// Sizes are used in execution order, then output index order. Order [0,1] with one output each
	/// and sizes [100,250] gives coder 0 100 and coder 1 250. Fewer sizes than outputs throws.
	/// </summary>
	private void ApplyUnpackSizes(UInt64List c) {
		int i = 0;
		for (int j = 0; j < this.order.GetCount(); j++) {
			CoderBase k=this.coders.GetMethod(this.order.GetAt(j));
			for (int n = 0; n < k.GetInfo().NumOutStreams; n++){
				if (i >= c.GetCount()){
					throw new PgpException("unpacked size invalid");
				}
				k.GetOutStream(n).SetWriteLength(c.Get(i));
				i++;
			}
		}
	}
	/// <summary>
	/// Turns each binding's coder and index into flat stream indexes by adding the stream counts of
	/// all earlier coders. With output counts [1,2], coder 1 index 1 becomes 2.
	/// </summary>
	public BindPairList GetCoderStats() {
		BindPairList localFUy = new BindPairList();
		for (int i = 0; i < this.bindings.GetCount(); i++) {
			BindPair localFUA = new BindPair();
			StreamBinding localBinding = this.bindings.GetCodec(i);
			for (int j = 0; j < localBinding.OutCoder; j++) {
				localFUA.OutIndex += this.coders.GetMethod(j).GetInfo().NumOutStreams;
			}
			localFUA.OutIndex += localBinding.OutIndex;
			for (int k = 0; k < localBinding.InCoder; k++) {
				localFUA.InIndex += this.coders.GetMethod(k).GetInfo().NumInStreams;
			}
			localFUA.InIndex += localBinding.InIndex;
			localFUy.AddItem(localFUA);
		}
		return localFUy;
	}
	public UInt64List GetUnpackSizes() {
		UInt64List localFUq = new UInt64List();
		localFUq.CopyFrom(this.unpackSizes);
		return localFUq;
	}
	public void SetTempPath(string c) {
		this.tempPath=c;
	}
	public void ReleaseResources() {
	}
	/// <summary>
	/// The destination becomes outStreams[0]. Packed stream CRCs and sizes are taken before
	/// MergeOutputs appends the extra outputs to it, so each entry describes one output.
	/// </summary>
	public void Encode(Folder c, IReadableStream d, IWritableStream e) {
		LoadCoders(c);
		SetDefaultInStream(d);
		AddOutStream(e);
		PrepareCoders();
		try {
			ExecuteCoders();
			e.Flush();
			c.Streams = BuildPackedStreams();
			c.BindPairs = GetCoderStats();
			c.UnpackSizes = GetUnpackSizes();
			MergeOutputs();
			return;
		}finally {
			CloseTempStreams();
		}
	}
	public void SetDefaultInStream(IReadableStream c) {
		this.defaultInStream=c;
	}
	public void Dispose(){
	}
}
