namespace Ixvazo
{
	/// <summary>
	/// Transform steps of an S/MIME message (the owner). The steps take the message streams and header lists
	/// and leave them unchanged.
	/// </summary>
	internal sealed class TransformPipeline
	{
		private object message;

		public TransformPipeline(object owner)
		{
			message = owner;
		}

		protected internal void Finish()
		{
		}

		public void Prepare(ByteStream2 input, ByteStream2 output, ObjectList algorithm, ObjectList encodedParameters)
		{
		}

		public void Execute(ByteStream2 input, ByteStream2 output, ObjectList algorithm, ObjectList encodedParameters)
		{
		}

		public void Validate(ByteStream2 input, ByteStream2 output, ObjectList algorithm, ObjectList encodedParameters)
		{
		}

		public void Transform(ByteStream2 input, ByteStream2 output, ObjectList algorithm, ObjectList encodedParameters)
		{
		}

		public void Complete(ByteStream2 input, ByteStream2 output, ObjectList algorithm, ObjectList encodedParameters)
		{
		}

		public void Run(ByteStream2 input, ByteStream2 output, ObjectList algorithm, ObjectList encodedParameters)
		{
			MemoryOutputStream memory = new MemoryOutputStream();
			ObjectList parameters = new ObjectList();

			// Transform must run first: it fills parameters, which Complete then receives as its
			// algorithm argument.
			Transform(input, memory, algorithm, parameters);

			// The transformed bytes are wrapped as a byte stream before they are passed on to
			// Complete.
			ByteArrayDataSource data = new ByteArrayDataSource(memory.ToArray());

			Complete(data, output, parameters, encodedParameters);
		}

		protected internal void Reset()
		{
		}
	}
}
