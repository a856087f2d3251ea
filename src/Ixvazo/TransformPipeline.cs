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
	}
}
