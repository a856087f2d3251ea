using System;
using System.Collections;
using System.IO;

namespace talvoria
{
	internal sealed class RRB : RBk
	{
		/// <summary>
		/// Entry point. Each call uses its own reader, so only the segment cache is shared between
		/// calls. An IOException escaping the parse is wrapped in RBi, while RBi errors raised
		/// inside pass through unchanged.
		/// </summary>
		public static RRH B(string path, RCD stream, string segmentsPath)
		{
			iVA reader = new iVA(null, new object());
			reader.q(true);
			reader.U(true);
			reader.a(true);
			reader.w(false);
			RRH result;
			try
			{
				result = RRB.ParseSchema(reader, path, stream, segmentsPath);
			}
			catch (IOException e)
			{
				throw new RBi(e);
			}
			return result;
		}

		/// <summary>
		/// Empties the shared segment cache under its lock, so the next load with k set rereads
		/// each segment file.
		/// </summary>
		public static void I()
		{
			lock (segmentCache)
			{
				segmentCache.Clear();
			}
		}

		/// <summary>
		/// Release and DocumentType are checked in that order, and a schema that fails either check
		/// is rejected with code 1044 before any segment file is opened.
		/// </summary>
		private static RRH ParseSchema(iVA reader, string path, RCD stream, string segmentsPath)
		{
			RRH rrh = new RRH();
			RRB.ReadInto(reader, path, stream);
			string release = "";
			if (reader.bq("/json/Release"))
			{
				release = reader.Ah();
				rrh.R(release);
			}else {
				throw new RBi(1044, "Invalid schema.");
			}
			if (reader.bq("/json/DocumentType"))
			{
				rrh.s(reader.Ah());
			}else {
				throw new RBi(1044, "Invalid schema.");
			}
			// With no segmentsPath, the segment file is looked for beside the schema. For path
			// null and release "X", the first candidate is "./" plus a fixed prefix plus "X.json";
			// when Rim.Of rejects it, "./X.json" is used. That fallback is not checked again here,
			// so a missing file is left for ReadInto to report.
			if (segmentsPath == null || segmentsPath.Length <= 0)
			{
				string directory = (path == null) ? "./" : (new RBz(path).g() + "/");
				string file = directory + "RSSBus_" + release + ".json";
				if (!Rim.Of(file))
				{
					file = directory + release + ".json";
				}
				// The cache is keyed by the path string as built here, so the same file reached
				// through two different spellings is loaded and stored twice.
				if (RRB.k)
				{
					Hashtable cached = RRB.GetSegments(file);
					rrh.w(cached);
				}else {
					rrh.w(RRB.LoadSegments(file));
				}
			}else {
				if (RRB.k)
				{
					Hashtable cached = RRB.GetSegments(segmentsPath);
					rrh.w(cached);
				}else {
					rrh.w(RRB.LoadSegments(segmentsPath));
				}
			}
			// Unlike the other list parsers, ParseTransactionSets receives the first entry itself
			// (n() of the TransactionSet node) rather than its parent.
			rrh.f(RRB.ParseTransactionSets(reader.bw("/json/TransactionSet").n()));
			return rrh;
		}

		/// <summary>
		/// Walks each child of the element node and applies it by key, after passing the key
		/// through Rim.D; unknown keys are ignored. The components and syntax nodes are only
		/// remembered during the walk and parsed afterwards. By then the element's final name is
		/// fixed, and that name becomes the components' parent name and the syntax rules' prefix.
		/// </summary>
		private static RRY ParseElement(iVl node, Hashtable qualifiers, string parentName, int position)
		{
			RRY rry = new RRY();
			iVl child = node.n();
			iVl componentsNode = null;
			iVl syntaxNode = null;
			while (child != null)
			{
				string key = Rim.D(child.e());
				string value = child.GG();
				if (key.Equals(RRB.IdKey))
				{
					rry.g(value);
				}else {
					if (key.Equals(RRB.NameKey))
					{
						rry.p(value);
					}else {
						if (key.Equals(RRB.DescKey))
						{
							rry.Y(value);
						}else {
							if (key.Equals(RRB.RequiredKey))
							{
								rry.q(value);
							}else {
								if (key.Equals(RRB.RepeatKey))
								{
									rry.R(Rim.f(child.GG()));
								}else {
									if (key.Equals(RRB.DataTypeKey))
									{
										rry.I(value);
									}else {
										if (key.Equals(RRB.LengthKey))
										{
											// "length" sets both bounds: a value of 5 sets
											// minLength to 5, and maxLength is then copied from it
											// as 5. Keys are applied in document order, so a later
											// minlength or maxlength overrides one bound again.
											rry.v(Rim.f(value));
											rry.c(rry.o());
										}else {
											if (key.Equals(RRB.MinLengthKey))
											{
												rry.v(Rim.f(value));
											}else {
												if (key.Equals(RRB.MaxLengthKey))
												{
													rry.c(Rim.f(value));
												}else {
													if (key.Equals(RRB.QualifiersKey))
													{
														rry.z(RRB.ParseQualifier(child));
													}else {
														if (key.Equals(RRB.CountKey))
														{
															rry.o(Rim.f(value));
														}else {
															if (key.Equals(RRB.ComponentsKey))
															{
																componentsNode = child;
															}else {
																if (key.Equals(RRB.SyntaxKey))
																{
																	syntaxNode = child;
																}else {
																	if (key.Equals(RRB.QualifierRefKey))
																	{
																		// A qualifier reference is trimmed and must name an
																		// entry loaded from the segment file's Qualifiers
																		// section. An unknown name rejects the whole schema
																		// with code 1044.
																		string reference = value;
																		reference = reference.Trim();
																		RRC rrc = (RRC)RBR.K(qualifiers, reference);
																		if (rrc == null)
																		{
																			throw new RBi(1044, "Invalid schema: Cannot find Qualifier \"" + reference + "\".");
																		}
																		rry.z(rrc);
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				child = child.U();
			}
			// The name is replaced before the id is rebuilt; both builders pass non-empty values
			// through Sanitize, turning '#' into '_'.
			rry.p(RRB.BuildElementName(rry, parentName, position));
			rry.g(RRB.BuildElementId(rry));
			if (componentsNode != null)
			{
				RRB.ParseComponents(rry, componentsNode, qualifiers);
				// Syntax rules are only read for elements that have a components node; on a plain
				// element a "syntax" key is dropped.
				if (syntaxNode != null)
				{
					rry.bb(RRB.ParseSyntaxRules(syntaxNode, rry.g()));
				}
			}
			return rry;
		}

		/// <summary>
		/// Each component is parsed with the composite's name as its parent name and with
		/// element.R(), read before that component is appended, as its position.
		/// </summary>
		private static void ParseComponents(RRY element, iVl node, Hashtable qualifiers)
		{
			iVl child = node.n();
			while (child != null)
			{
				RRY rry = RRB.ParseElement(child, qualifiers, element.g(), element.R());
				if (rry == null)
				{
					break;
				}
				element.T(rry);
				child = child.U();
			}
		}

		/// <summary>
		/// When no stream is given, the file at path is opened here and closed in the finally
		/// block, with close errors ignored. A stream passed in by the caller is read but left
		/// open. Open and read failures become RBi code 1000 carrying the IOException's message.
		/// </summary>
		private static void ReadInto(iVA reader, string path, RCD stream)
		{
			bool ownsStream = false;
			if (stream == null)
			{
				try
				{
					path = new RBz(path).bg();
					stream = new RCH(path);
				}
				catch (IOException e)
				{
					throw new RBi(1000, "Could not parse file: " + RBi.U(e));
				}
				ownsStream = true;
			}
			try
			{
				// Data is read in chunks of up to 10000 bytes, each converted by RHz.NI and handed
				// to the reader in order. The loop stops at the first read that returns zero or
				// less.
				byte[] array = new byte[10000];
				int count;
				while ((count = stream.kP(array)) > 0)
				{
					reader.ba(RHz.NI(array, 0, count));
				}
			}
			catch (IOException e2)
			{
				throw new RBi(1000, "Could not parse file: " + RBi.U(e2));
			}
			finally
			{
				if (ownsStream && stream != null)
				{
					try
					{
						stream.tG();
					}
					catch (IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Uses its own reader, separate from the schema's. Qualifiers is optional, and its entries
		/// are keyed by rrc.c() so elements can refer to them. Segments is required, and each
		/// parsed segment is stored under rgs.e().
		/// </summary>
		private static Hashtable LoadSegments(string path)
		{
			Hashtable hashtable = new Hashtable();
			iVA reader = new iVA(null, new object());
			reader.q(true);
			reader.U(true);
			reader.a(true);
			reader.w(false);
			RRB.ReadInto(reader, path, null);
			Hashtable qualifiers = new Hashtable();
			iVl node = reader.bw("/json/Qualifiers");
			iVl child = null;
			if (node != null)
			{
				child = node.n();
				while (child != null)
				{
					RRC rrc = RRB.ParseQualifier(child);
					RBR.D(qualifiers, rrc.c(), rrc);
					child = child.U();
				}
			}
			node = reader.bw("/json/Segments");
			if (node == null)
			{
				throw new RBi(1044, "Invalid schema.");
			}
			child = node.n();
			while (child != null)
			{
				// ParseSegment returns null for an entry without a key, which ends the walk; later
				// entries are not read.
				RGs rgs = RRB.ParseSegment(child, qualifiers);
				if (rgs == null)
				{
					break;
				}
				RBR.D(hashtable, rgs.e(), rgs);
				child = child.U();
			}
			return hashtable;
		}

		/// <summary>
		/// The node's own key goes to I, then each child's key and value go to p and Y, in order.
		/// </summary>
		private static RRC ParseQualifier(iVl node)
		{
			RRC rrc = new RRC();
			iVl current = node;
			rrc.I(current.e());
			current = current.n();
			while (current != null)
			{
				rrc.p(current.e());
				rrc.Y(current.GG());
				current = current.U();
			}
			return rrc;
		}

		/// <summary>
		/// "desc" sets the description. "elements" is parsed entry by entry, with the tag as parent
		/// name and rgs.w(), read before each append, as position. "syntax" becomes rules prefixed
		/// with the tag.
		/// </summary>
		private static RGs ParseSegment(iVl node, Hashtable qualifiers)
		{
			string tag = node.e();
			if (tag == null)
			{
				return null;
			}
			RGs rgs = new RGs(tag);
			iVl child = node.n();
			while (child != null)
			{
				string key = Rim.D(child.e());
				if (key.Equals(RRB.DescKey))
				{
					rgs.g(child.GG());
				}else {
					if (key.Equals("elements"))
					{
						for (iVl elementNode = child.n(); elementNode != null; elementNode = elementNode.U())
						{
							RRY rry = RRB.ParseElement(elementNode, qualifiers, tag, rgs.w());
							if (rry == null)
							{
								break;
							}
							rgs.U(rry);
						}
					}
					else {
						if (key.Equals(RRB.SyntaxKey))
						{
							rgs.M(RRB.ParseSyntaxRules(child, tag));
						}
					}
				}
				child = child.U();
			}
			return rgs;
		}

		/// <summary>
		/// Parses every node in the sibling chain from node onward into a top-level structure, in
		/// document order.
		/// </summary>
		private static RCi ParseTransactionSets(iVl node)
		{
			RCi rci = new RCi();
			while (node != null)
			{
				RGi structure = RRB.ParseStructure(node);
				rci.Add(structure);
				node = node.U();
			}
			return rci;
		}

		/// <summary>
		/// "min" is parsed as an integer, and "loop" and "choice" add nested structures through
		/// ParseChildren; "choice" also calls v(true) before its children are added. The syntax
		/// node is parsed only after the walk, so rgi.M(), used as the rule prefix, is read after
		/// every key has been applied.
		/// </summary>
		private static RGi ParseStructure(iVl node)
		{
			RGi rgi = new RGi();
			iVl child = node.n();
			iVl syntaxNode = null;
			while (child != null)
			{
				string key = Rim.D(child.e());
				string value = child.GG();
				if (key.Equals(RRB.IdKey))
				{
					rgi.a(value);
				}else {
					if (key.Equals(RRB.MinKey))
					{
						int min = Rim.f(value);
						rgi.e(min);
					}else {
						if (key.Equals(RRB.MaxKey))
						{
							// Quotes are stripped before comparing. "unbounded" (as matched by
							// RHz.It) becomes 999999, and a value of zero or below becomes 1: "5"
							// gives 5, while "0" and "-2" give 1.
							string max = value.Replace("\"", "");
							if (RHz.It(max, "unbounded"))
							{
								rgi.L(999999);
							}else {
								int num = Rim.f(max);
								rgi.L((num <= 0) ? 1 : num);
							}
						}else {
							if (key.Equals(RRB.SyntaxKey))
							{
								syntaxNode = child;
							}else {
								if (key.Equals(RRB.LoopKey))
								{
									RRB.ParseChildren(child, rgi);
								}else {
									if (key.Equals(RRB.ChoiceKey))
									{
										rgi.v(true);
										RRB.ParseChildren(child, rgi);
									}
								}
							}
						}
					}
				}
				child = child.U();
			}
			if (syntaxNode != null)
			{
				rgi.J(RRB.ParseSyntaxRules(syntaxNode, rgi.M()));
			}
			return rgi;
		}

		private static void ParseChildren(iVl node, RGi parent)
		{
			iVl child = node.n();
			while (child != null)
			{
				RGi structure = RRB.ParseStructure(child);
				if (structure == null)
				{
					break;
				}
				parent.q(structure);
				child = child.U();
			}
		}

		/// <summary>
		/// Returns the table cached under this exact path string; otherwise loads it with
		/// LoadSegments and stores it under the cache lock.
		/// </summary>
		private static Hashtable GetSegments(string path)
		{
			if (segmentCache.ContainsKey(path))
			{
				return (Hashtable)RBR.K(segmentCache, path);
			}
			Hashtable hashtable = RRB.LoadSegments(path);
			lock (segmentCache)
			{
				RBR.D(segmentCache, path, hashtable);
			}
			return hashtable;
		}

		/// <summary>
		/// Every child of node is parsed as one rule. Entries ParseSyntaxRule rejects, and rules
		/// whose s() is 0, are left out.
		/// </summary>
		private static RCi ParseSyntaxRules(iVl node, string prefix)
		{
			RCi rci = new RCi();
			for (node = node.n(); node != null; node = node.U())
			{
				RGm rgm = RRB.ParseSyntaxRule(node, prefix);
				if (rgm != null && rgm.s() > 0)
				{
					rci.Add(rgm);
				}
			}
			return rci;
		}

		/// <summary>
		/// A rule string is one code letter followed by pairs of characters, so only odd lengths of
		/// 3 or more are accepted. For "P0102" the type is 2 from 'P', and the loop visits indexes
		/// 1 and 3, passing ranges 1 to 3 and 3 to 5 to RHz.Nv; each result is prefixed with
		/// prefix. Even lengths and lengths below 3 return null.
		/// </summary>
		private static RGm ParseSyntaxRule(iVl node, string prefix)
		{
			string text = node.GG();
			if (text == null || text.Length < 3 || text.Length % 2 == 0)
			{
				return null;
			}
			RGm rgm = new RGm();
			rgm.B(RRB.ToRuleType(text[0]));
			for (int index = 1; index < text.Length; index += 2)
			{
				rgm.o(prefix + RHz.Nv(text, index, index + 2));
			}
			return rgm;
		}

		/// <summary>
		/// Maps the seven code letters to 1 through 7; any other letter, including lower case,
		/// yields 0.
		/// </summary>
		private static int ToRuleType(char code)
		{
			switch (code)
			{
			case 'E':
				return 1;
			case 'P':
				return 2;
			case 'R':
				return 3;
			case 'O':
				return 4;
			case 'C':
				return 5;
			case 'L':
				return 6;
			case 'F':
				return 7;
			default:
				return 0;
			}
		}

		/// <summary>
		/// Uses the element's own name when Rim.q does not reject it, otherwise Rim.s of the parent
		/// name and position + 1.
		/// </summary>
		private static string BuildElementName(RRY element, string parentName, int position)
		{
			if (!Rim.q(element.g()))
			{
				return RRB.Sanitize(element.g());
			}
			return Rim.s(parentName, position + 1);
		}

		/// <summary>
		/// An element without an id gets "" rather than a generated value.
		/// </summary>
		private static string BuildElementId(RRY element)
		{
			if (!Rim.q(element.I()))
			{
				return RRB.Sanitize(element.I());
			}
			return "";
		}

		private static string Sanitize(string value)
		{
			return value.Replace('#', '_');
		}

		private const string IdKey = "id";

		private const string NameKey = "name";

		private const string DescKey = "desc";

		private const string RequiredKey = "required";

		private const string RepeatKey = "repeat";

		private const string LengthKey = "length";

		private const string MinLengthKey = "minlength";

		private const string MaxLengthKey = "maxlength";

		private const string QualifiersKey = "qualifiers";

		private const string DataTypeKey = "datatype";

		private const string QualifierRefKey = "qualifierref";

		private const string CountKey = "count";

		private const string ComponentsKey = "components";

		/// <summary>
		/// Same text as IdKey.
		/// </summary>
		private const string ElementIdKey = "id";

		private const string MinKey = "min";

		private const string MaxKey = "max";

		private const string SyntaxKey = "syntax";

		private const string LoopKey = "loop";

		private const string ChoiceKey = "choice";

		/// <summary>
		/// When true, segment tables are loaded once per path and shared through segmentCache; when
		/// false, every schema load rereads its segment file.
		/// </summary>
		public static bool k = false;

		/// <summary>
		/// Maps a segment-file path to its loaded table. Stores and I's Clear lock on this
		/// Hashtable itself.
		/// </summary>
		private static Hashtable segmentCache = new Hashtable();
	}
}
