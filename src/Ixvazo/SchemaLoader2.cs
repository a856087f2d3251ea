/*
 * Loads transaction schemas from files or streams in several formats and keeps them in three
 * parallel lists. loops holds each resulting TransactionSet2, names holds an uppercased key per
 * result from AddName, and fileKeys holds a key derived from the path on the file route.
 * LoadSchema and LoadFromStream pick a loader by format number, detecting it from header and
 * extension when it is 0. FindMatchingResult later looks a set up by an envelope and a code, using
 * the index the lists share.
 */
using System;
using System.Globalization;

namespace Ixvazo
{

	//===================================================================
	//
	// class SchemaLoader2
	//
	//===================================================================
	
	
/*---CLASS DECLARATION----------------*/
internal sealed class SchemaLoader2 : AtomBase
{

	//---CONSTRUCTORS---------------------

	public SchemaLoader2() : base()
	{
		tStructName = "Loop";
	}
	
	
	//---CLASS INSTANCE METHODS-----------
	
	public void Reset()
	{
        // Clears results and keys and restores the default loop label; the values from
        // SetSegmentPrefix, SetVersionCode and SetSchemaVersion are kept.
        names.Clear();
        fileKeys.Clear();
		
        loops.Clear();
		
		x12Name = "";
		tStructName = "Loop";
	}
	
	public string GetLoopLabel()
	{
		return tStructName;
	}
	
	public void SetLoopLabel(string v)
	{
		tStructName = v;
	}
	
	public void SetGroupTag(string s)
	{
		x12Name = s;
	}
	
	public void SetSegmentPrefix(string s)
	{
		edifactName = s;
	}
	
	public void SetVersionCode(string s)
	{
		tradacomsName = s;
	}
	
	public void SetSchemaVersion(string s)
	{
		oldTradacomsName = s;
	}
	
	public ObjectList GetResults()
	{
        return loops;
	}

    public void LoadSchema(string b, int i)
    {
        try
        {
            // n0 marks where this call's results start, since archive loading can add several.
            int n0 = loops.GetCount();
            if (i == 0)
            {
                // The header check runs first and opens the file, so a binary schema is recognised
                // whatever its extension. Extensions are compared in lower case, and anything
                // unmatched loads as an archive.
                if (IsBinarySchema(b))
                {
                    LoadBinarySchema(b);
                }
                else if (IsXsdFile(b))
                {
                    LoadXsdSchema(b);
                }
                else if (IsPyFile(b))
                {
                    LoadPySchema(b);
                }
                else if (IsConfigFile(b))
                {
                    this.LoadConfigSchema(b);
                }
                else if (IsJsonFile(b))
                {
                    LoadJsonSchema(b, null, oldTradacomsName);
                }
                else
                {
                    this.LoadArchiveSchemas(b);
                }
            }
            else if (i == 1)
            {
                LoadBinarySchema(b);
            }
            else if (i == 2)
            {
                LoadXsdSchema(b);
            }
            else if (i == 3)
            {
                this.LoadArchiveSchemas(b);
            }
            else if (i == 4)
            {
                LoadPySchema(b);
            }
            else if (i == 5)
            {
                this.LoadConfigSchema(b);
            }
            else if (i == 6)
            {
                LoadJsonSchema(b, null, oldTradacomsName);
            }
            else
                throw new PgpException(1044, "Invalid schema format.");
			
            // Runs for every format and adds one file key per new result, so fileKeys grows in step
            // with loops.
            for (int k = n0; k < loops.GetCount(); ++k)
                RecordSegmentKey(b);
        }
        catch (System.IO.IOException e1)
        {
            // IOExceptions from any loader are rethrown wrapped in a PgpException.
            throw new PgpException(e1);
        }
    }

	/// <summary>
	/// @exclude
	/// </summary>
	public TransactionSet2 FindMatchingResult(EnvelopeBase a, string c)
	{
		// Keys have the form prefix-code in upper case. When the string from Ry is longer than 5
		// characters, both the full form and a form cut to 5 are tried: ABCDEFG with code XY tries
		// ABCDEFG-XY and ABCDE-XY, and the first name equal to either wins.
		string s = a.Ry();
		string x = null;
		if (s.Length > 5)
		{
			x = s + "-" + c;
			x = x.ToUpper(CultureInfo.InvariantCulture);

			s = StringHelper.Substring(s, 0, 5);
		}
				
		s = s + "-" + c;
		
		s = s.ToUpper(CultureInfo.InvariantCulture);
			
		int r = names.GetCount();
		for (int i = 0; i < r; ++i)
		{
			// && binds tighter than ||, so a name equal to s matches even when x is null.
			if (x != null && x.Equals(names.Get(i)) || s.Equals(names.Get(i)))
			{
                return (TransactionSet2)loops.Get(i);
			}
		}
		
        // When no name matches, the number from Ru decides the fallback, taken from the inner
        // dialect when there is one. A value of 1 with code CONTRL takes the first name ending in
        // CONTRL, and 4 takes the first file key containing s.
        int ff = a.Ru();
		EnvelopeBase t = a.GetInnerDialect();
		if (t != null)
            ff = t.Ru();
		
		if (ff == 1 && Hl7Utilities.EqualsNullSafe(c, "CONTRL"))
		{
			r = names.GetCount();
			for (int i = 0; i < r; ++i)
			{
				// s is reused here; the later branch needs ff of 4, so it never sees this value.
				s = (string)names.Get(i);
				if (s.EndsWith("CONTRL", StringComparison.Ordinal))
				{
                    return (TransactionSet2)loops.Get(i);
				}
			}
		}
		
		if (ff == 4)
		{
			r = fileKeys.GetCount();
			for (int i = 0; i < r; ++i)
			{
				if (((string)fileKeys.Get(i)).IndexOf(s, StringComparison.Ordinal) >= 0)
				{
                    return (TransactionSet2)loops.Get(i);
				}
			}
		}
		
		return null;
	}
	
	
	/// <summary>
	/// @exclude
	/// </summary>
	public void LoadBinarySchema(string s)
	{
		XmlTreeConverter x = new XmlTreeConverter();
		TransactionSet2 l = x.ConvertText(s);
        loops.Add(l);
		AddName(l);
	}
	
	/// <summary>
	/// @exclude
	/// </summary>
	public void LoadXsdSchema(string s)
	{
		SchemaConverter2 x = new SchemaConverter2();
		x.SetLoopMarker(tStructName);
		x.SetRootElementName(x12Name);
		TransactionSet2 l = x.ConvertFile(s);
        loops.Add(l);
		AddName(l);
	}
	
	/// <summary>
	/// @exclude
	/// </summary>
	public void LoadPySchema(string s)
	{
		EdiInterchangeBuilder x = new EdiInterchangeBuilder();
		TransactionSet2 l = x.BuildInterchange(s);
        loops.Add(l);
		AddName(l);
	}
	
	/// <summary>
	/// @exclude
	/// </summary>
	public void LoadConfigSchema(string s)
	{
		SchemaBuilder xja = new SchemaBuilder();
		TransactionSet2 l = xja.BuildDocument(s);
        loops.Add(l);
		AddName(l);
	}
	
	/// <summary>
	/// @exclude
	/// </summary>
	public void LoadArchiveSchemas(string s)
	{
		SchemaLoader x = new SchemaLoader();
		TransactionSet2[] l = x.LoadFromString(s);
		int i = 0, j = l.Length;
		for (; i < j; ++i)
		{
            loops.Add(l[i]);
			AddName(l[i]);
		}
	}
	
	/// <summary>
	/// @exclude
	/// </summary>
	public void LoadJsonSchema(string s, ByteStream2 b, string oldTdName)
	{
		SchemaConverter jz = new SchemaConverter();
		TransactionSet2 t = jz.BuildJson(s, b, oldTdName);
        loops.Add(t);
		AddName(t);
	}

	/// <summary>
	/// @exclude
	/// </summary>
	public void LoadFromStream(ByteStream2 p, int i)
	{
		if (i == 0)
			throw new PgpException(1044, "Schema format (automatic) cannot be used with input stream.");
		
		if (i == 1)
		{
			LoadBinaryStream(p);
		}
		else if (i == 2)
		{
			LoadXsdStream(p);
		}
		else if (i == 3)
		{
			LoadArchiveStream(p);
		}
		else if (i == 4)
		{
			throw new PgpException(1044, "Schema format (BOTS) cannot be used with input stream.");
		}
		else if (i == 6)
		{
			// The stream path adds no file key through RecordSegmentKey, so fileKeys falls behind
			// loops.
			LoadJsonSchema(null, p, oldTradacomsName);
		}
		else if (i == 5)
		{
			throw new PgpException(1044, "Schema format (Altova) cannot be used with input stream.");
		}
		else
			throw new PgpException(1044, "Invalid schema format.");
	}
	
	/// <summary>
	/// @exclude
	/// </summary>
	public void LoadBinaryStream(ByteStream2 in_Renamed)
	{
		XmlTreeConverter x = new XmlTreeConverter();
		TransactionSet2 t = x.ConvertDocument(in_Renamed);
		// Adding the name before the result, unlike the file loaders, leaves the index pairing the
		// same.
		AddName(t);
        loops.Add(t);
	}
	
	/// <summary>
	/// @exclude
	/// </summary>
	public void LoadXsdStream(ByteStream2 in_Renamed)
	{
		SchemaConverter2 x = new SchemaConverter2();
		x.SetLoopMarker(tStructName);
		x.SetRootElementName(x12Name);
		TransactionSet2 t = x.ConvertStream(in_Renamed);
		AddName(t);
        loops.Add(t);
	}
	
	/// <summary>
	/// @exclude
	/// </summary>
	public void LoadArchiveStream(ByteStream2 in_Renamed)
	{
		SchemaLoader x = new SchemaLoader();
		TransactionSet2[] l = x.LoadFromStream(in_Renamed);
		int i = 0, j = l.Length;
		for (; i < j; ++i)
		{
			AddName(l[i]);
            loops.Add(l[i]);
		}
	}

	/// <summary>
	/// @exclude
	/// </summary>
	public void RecordSegmentKey(string name)
	{
		// Example: schemas\abc_def.json becomes abc_def.json and then ABC-DEF.JSON; the key keeps
		// the extension.
		string r = name.Replace("\\", "/");
		int i = r.LastIndexOf('/') + 1;
		r = StringHelper.Substring(r, i);
		r = r.Replace("_", "-");
        r = r.ToUpper(CultureInfo.InvariantCulture);
        fileKeys.Add(r);
    }
	
	/// @exclude
	public void CopyFrom(SchemaLoader2 c)
	{
		// Replaces this loader's lists with copies of the other's entries, so a later Add or Clear
		// on either loader's lists does not touch the other's.
		base.CopyBaseFrom(c);
		
		tStructName = c.tStructName;
		x12Name = c.x12Name;
		edifactName = c.edifactName;
		tradacomsName = c.tradacomsName;
		oldTradacomsName = c.oldTradacomsName;
		
		names.Clear();
        int s = c.names.GetCount();
		int i = 0;
		for (; i < s; ++i)
		{
            names.Add(c.names.Get(i));
		}
		
		loops.Clear();
        for (int i0 = 0; i0 < c.loops.GetCount(); ++i0)
        {
            loops.Add(c.loops.Get(i0));
        }
		
		fileKeys.Clear();
        for (int i1 = 0; i1 < c.fileKeys.GetCount(); ++i1)
        {
            fileKeys.Add(c.fileKeys.Get(i1));
        }
	}
	
	private void AddName(TransactionSet2 a)
	{
		string t = a.GetLabel();
		// An empty or "-" label is replaced by the segment prefix cut to 5 characters, a hyphen
		// and the version code, but only when both are set; otherwise the label is kept as is.
		// Example: prefix ABCDEFG and version 12 give ABCDE-12.
		if (t.Length <= 0 || t.Equals("-"))
		{
            if (edifactName.Length > 0 && tradacomsName.Length > 0)
            {
                t = edifactName;
                if (t.Length > 5)
                    t = StringHelper.Substring(t, 0, 5);

                t = t + "-" + tradacomsName;
            }
		}
		
		t = t.ToUpper(CultureInfo.InvariantCulture);		
		
        names.Add(t);
	}
	
	private bool IsXsdFile(string s)
	{
		string t = Hl7Utilities.ToLowerCase(s);
		return t.EndsWith(".xsd", StringComparison.Ordinal);
	}
	
	private bool IsPyFile(string s)
	{
		string t = Hl7Utilities.ToLowerCase(s);
		return t.EndsWith(".py", StringComparison.Ordinal);
	}
	
	private bool IsConfigFile(string s)
	{
		string t = Hl7Utilities.ToLowerCase(s);
		return t.EndsWith(".config", StringComparison.Ordinal);
	}
	
	private bool IsJsonFile(string s)
	{
		string t = Hl7Utilities.ToLowerCase(s);
		return t.EndsWith(".json", StringComparison.Ordinal);
	}
	
	private bool IsBinarySchema(string s)
	{
		ByteStream2 inputStream = null;
		try
		{
			inputStream = new FileInputStream(s);
			byte[] bhdr = new byte[2];
			// A file shorter than two bytes leaves the unread entries at zero, so it counts as not
			// binary.
			inputStream.Read(bhdr, 0, bhdr.Length);
			// Header 7,2 is accepted, while 7,1 is rejected with code 1044 instead of falling
			// through to the extension checks.
			if (bhdr[0] == 7 && bhdr[1] == 2)
				return true;
			else if (bhdr[0] == 7 && bhdr[1] == 1)
			{
				throw new PgpException(1044, "Invalid binary schema format. This binary schema is not compatible with this edition. Please recompile the schema.");
			}

			return false;
		}
		finally
		{
			if (inputStream != null)
			{
				// ou is called on the file stream even when the check returns or throws.
				inputStream.ou();
			}
		}
	}
	

	//---PRIVATE CLASS DATA---------------

	private ObjectList names = new ObjectList();
	/// <summary>
	/// FindMatchingResult returns loops entry i for a match at index i of names or fileKeys.
	/// </summary>
	private ObjectList loops = new ObjectList();
	private ObjectList fileKeys = new ObjectList();
	
	/// <summary>
	/// Loop marker and root name passed to SchemaConverter2 for XSD loads; the constructor and
	/// Reset set the marker to Loop.
	/// </summary>
	private string tStructName = "";
	private string x12Name = "";
	private string edifactName = "";
	private string tradacomsName = "";
	private string oldTradacomsName = "";
} //End class SchemaLoader2
}
