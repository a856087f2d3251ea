/*
 * Thin front end over RjG. s parses the archive, Y and c expose its files, and T decodes each
 * folder that holds at least one file the RjB extractor wants, getting passwords and keys through
 * the extractor. R reports a file whose v() is false to the extractor without decoding, writing
 * zero bytes when Q is false; X closes or swaps the stream.
 */
namespace talvoria
{
	internal sealed class RjT
	{
		private RjG reader;

		public RjT()
		{
		}

		public void s(RQA input, string password)
		{
			this.reader = new RjG(input, password);
			this.reader.T();
		}

		public int Y()
		{
			return this.reader.r.a();
		}

		public RYQ c(int index)
		{
			return this.reader.r.h(index);
		}

		public void T(RjB extractor, string outputName, RQA input)
		{
			for (int folderIndex = 0; folderIndex < this.reader.kvj.a(); folderIndex++)
			{
				RjP folder = this.reader.kvj.a(folderIndex);
				bool needed = false;
				for (int fileIndex = 0; fileIndex < folder.O.a(); fileIndex++)
				{
					if (extractor.id(folder.O.s(fileIndex)))
					{
						needed = true;
						break;
					}
				}
				if (needed)
				{
					RjG.R(folder, folderIndex, extractor, false, "");
					RYY output = new RYY(folder, this.reader.r, extractor);
					RjG.s(folder, folder.i, outputName, input, output);
					output.Close();
				}
			}
		}

		public void R(RjB extractor, int index)
		{
			RYQ file = this.c(index);
			if (file.v())
			{
				throw new RBi("The file is not empty:" + file.E);
			}
			if (!extractor.id(index))
			{
				return;
			}
			extractor.uC(index, file.Q);
			if (!file.Q)
			{
				byte[] data = new byte[0];
				extractor.OF(index, data, 0, 0);
			}
			extractor.uF(index, -1);
		}

		public void X()
		{
			this.reader.B();
		}

		public void X(RQA input)
		{
			this.reader.K(input);
		}
	}
}
