/*
 * Runs a BCJ x86 or Delta filter over input 0 into output 0 through a 131072-byte working buffer.
 * Execute first creates the filter from the method id, handing it the stored properties when
 * decoding, and then Run streams the data. After encoding, GetProperties reports the filter's own
 * properties.
 */
namespace Ixvazo;
/*
 * Class for BCJ and Delta filter coder. 
 */
sealed class FilterCoder:CoderBase{
	private const int BufferSize=131072;
	private byte[] buffer;
	private bool limited;
	private long limit;
	private long written;
	private IBufferStream filter;
	private byte[] properties=new byte[0];
	private bool encoding;
	public FilterCoder(bool c, long d):this(c, CoderInfo.FromId(d)){

	}
	public FilterCoder(bool c, CoderInfo d):base(d){
		this.buffer=new byte[131072];
		this.encoding=c;
	}
	private void Restart(){
		this.written=0;
		this.limited=false;
		this.filter.ResetBuffer();
	}
	private void CreateFilter() {
		long l1=base.GetInfo().MethodId;
		if (l1 == 50528515) {
			this.filter=new BcjX86Filter();
		}else if (l1 == 3) {
			this.filter=new DeltaFilter();
		}
		if (!this.encoding && this.filter != null) {
			this.filter.WriteBufferArray(this.properties);
		}
	}
	public override void Execute() {
		CreateFilter();
		Run(0L);
	}

	/// <summary>
	/// When a limit is set, the write is cut to what remains. Limit 1000, written 900 and d 300
	/// writes 100 bytes.
	/// </summary>
	private void WriteOutput(IWritableStream c, int d) {
		if (this.limited) {
			long l1=this.limit-this.written;
			if (d > l1) {
				d=(int)l1;
			}
		}
		WriteBlock(c, this.buffer, 0, d);
		this.written += d;
	}
	private void WriteBlock(IWritableStream c, byte[] d, int e, int f) {
		c.Write(d, e, f);
	}
	/// <summary>
	/// c is a byte limit, where zero means none. Each pass reads input after the i leftover bytes,
	/// lets the filter convert a prefix of the m buffered bytes, writes that prefix and moves the
	/// rest to the front. A negative Read count is treated as zero.
	/// </summary>
	private void Run(long c){
		Restart();
		int i=0;
		this.limited=(c != 0L);
		if (this.limited) {
			this.limit=c;
		}
		while ((!this.limited) || (this.written < this.limit)) {
			int j=131072-i;
			int k=base.InStreams.GetDecoder(0).Read(this.buffer, i, j);
			if (k < 0) {
				k=0;
			}
			int m=i+k;
			i=filter.ReadBufferPart(this.buffer, m, this.encoding);
			// When the filter reports more than m bytes, the gap up to i is zero-filled and the
			// filter is run again over the longer buffer.
			if (i > m) {
				for (; m < i; m++) {
					this.buffer[m] = 0;
				}
				i=filter.ReadBufferPart(this.buffer, m, this.encoding);
			}
			IWritableStream localFjt=OutStreams.GetOutStream(0);
			// Zero converted ends the run. Any remaining m bytes are written unchanged.
			if (i == 0) {
				if (m == 0) {
					return;
				}
				WriteOutput(localFjt, m);
				return;
			}
			WriteOutput(localFjt, i);
			// Unconverted bytes from i to m move to the buffer start. For example, m 100 and i 96
			// leave 4 bytes.
			int n=0;
			while (i < m) {
				this.buffer[(n++)] = this.buffer[(i++)];
			}
			i=n;
		}
	}
	public override byte[] GetProperties() {
		if (this.filter != null) {
			return this.filter.ToBufferArray();
		}
		return this.properties;
	}
	public override void SetProperties(byte[] c) {
		this.properties=c;
	}
}
