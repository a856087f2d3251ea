/*
 * Checks one relation rule over a list of subject names against an element lookup, and writes a
 * numbered report entry to a log writer when the rule fails. Validate picks the check from
 * ruleType, which starts at 2. Each check asks IsPresent about each subject, and several treat the
 * first subject as a trigger for the rest. Subjects come from AddSubject in order, and BuildXml
 * writes the rule type and the comma-joined subjects as a relVal node.
 */
namespace Ixvazo
{
	//===================================================================
	//
	// class ElementRuleValidator
	//
	//===================================================================
	
	
/*---CLASS DECLARATION----------------*/
internal sealed class ElementRuleValidator : AtomBase
{

	//---CONSTRUCTORS---------------------

	public ElementRuleValidator() : base()
	{
		// Default rule type 2 selects ValidatePaired in Validate.
		ruleType = 2;
	}

	
	//---CLASS INSTANCE METHODS-----------
	
	/// <summary>
	/// @exclude
	/// </summary>
	public void ResetValType(int i)
	{
		ruleType = i;
		sub.Clear();
	}
	
	public int GetValType()
	{
		return ruleType;
	}
	
	public void SetValType(int i)
	{
		ruleType = i;
	}
	
	public string GetFirstSubject()
	{
		return (string)sub.Get(0);
	}
	
	
	/// <summary>
	/// Null or empty names are dropped, so the first non-empty name added becomes the trigger
	/// subject for the conditional checks.
	/// </summary>
	public void AddSubject(string s)
	{
		if (!Hl7Utilities.IsNullOrEmpty(s))
			sub.Add(s);
	}
	
	/// <summary>
	/// Does nothing when log is null or ruleType matches none of the cases; otherwise the position
	/// arguments reach the chosen check unchanged. Types: 1 exclusion, 2 paired, 3 required, 4 one
	/// or none, 5 conditional, 6 list conditional, 7 first then none.
	/// </summary>
	public void Validate(ElementLookup lookup, int row, string tag, int bytesCount, int charCount, int byteOffset, ILogEntryWriter log)
	{
		if (log == null)
			return;
		
		switch (ruleType)
		{
			case 2:
				ValidatePaired(lookup, row, tag, bytesCount, charCount, byteOffset, log);
				break;
			case 3:
				ValidateRequired(lookup, row, tag, bytesCount, charCount, byteOffset, log);
				break;
			case 1:
				ValidateExclusion(lookup, row, tag, bytesCount, charCount, byteOffset, log);
				break;
			case 5:
				ValidateConditional(lookup, row, tag, bytesCount, charCount, byteOffset, log);
				break;
				
			case 6:
				ValidateListConditional(lookup, row, tag, bytesCount, charCount, byteOffset, log);
				break;
			case 4:
				ValidateOneOrNone(lookup, row, tag, bytesCount, charCount, byteOffset, log);
				break;
			case 7:
				ValidateFirstThenNone(lookup, row, tag, bytesCount, charCount, byteOffset, log);
				break;
			default:
				return;
		}
	}

	public XmlNode BuildXml()
	{
		ObjectList attributes = new ObjectList();
		attributes.Add(NodeFactory.CreateIntAttribute("valType", GetValType()));
		
		// Example: subjects A, B, C give a subjects attribute of "A,B,C"; a comma follows each
		// subject but the last.
		string r = "";
		int j = sub.GetCount();
		for (int i = 0; i < j; ++i)
		{
			r += sub.Get(i)?.ToString();
			if (i < j - 1)
				r += ",";
		}
		
		attributes.Add(NodeFactory.CreateAttribute("subjects", r));
		return NodeFactory.CreateNode("relVal", attributes, "");
	}
	

	//---PRIVATE CLASS DATA---------------
	
    private void ValidateOneOrNone(ElementLookup lookup, int row, string tag, int bytesCount, int charCount, int byteOffset, ILogEntryWriter log)
    {
        // Collects every present subject, then reports code 46 listing them when more than one is
        // present; one or none present passes. Unlike ValidateExclusion it scans all subjects and
        // names only the present ones.
        ObjectList present = new ObjectList();
        int c = sub.GetCount();
        for (int o = 0; o < c; ++o)
        {
            string s = (string)sub.Get(o);
            if (IsPresent(lookup, s))
            {
                present.Add(s);
            }
        }

        if (present.GetCount() > 1)
        {
            string message = "One or None validation failed. Only one of the elements can be present or none should be present, but the following elements are present: ";
            int count = present.GetCount();
            for (int n = 0; n < count; ++n)
            {
                if (n > 0)
                    message += ", ";

                message += (string)present.Get(n);
            }

            log.Report(46, message, row, tag, "000", "8", "I12", bytesCount, charCount, byteOffset);
        }
    }
    
    private void ValidateFirstThenNone(ElementLookup lookup, int row, string tag, int bytesCount, int charCount, int byteOffset, ILogEntryWriter log)
    {
        // When the first subject is absent the rule holds whatever else is present. Otherwise
        // every later present subject is listed, so subjects A, B, C with A and C present report
        // code 45 naming C.
        if (!IsPresent(lookup, GetFirstSubject()))
        {
            return;
        }

        string found = "";
        int count = sub.GetCount();
        for (int n = 1; n < count; ++n)
        {
            string s = (string)sub.Get(n);
            if (IsPresent(lookup, s))
            {
                if (found.Length > 0)
                {
                    found += ", ";
                }

                found += s;
            }
        }

        if (found.Length > 0)
        {
            string message = "First, then None validation failed. Since element " + GetFirstSubject() + " is present, none of these elements can be present: " + found;
            log.Report(45, message, row, tag, "000", "8", "I12", bytesCount, charCount, byteOffset);
        }
    }
    
    private void ValidatePaired(ElementLookup lookup, int row, string tag, int bytesCount, int charCount, int byteOffset, ILogEntryWriter log)
    {
        // All-or-none rule: code 40 is reported only when some but not all subjects are present.
        // Example: subjects A, B, C with only B present give missing "A, C"; none present passes.
        bool allPresent = true;
        bool anyPresent = false;
        string missing = "";
        int e = sub.GetCount();
        for (int c = 0; c < e; ++c)
        {
            string s = (string)sub.Get(c);
            if (IsPresent(lookup, s))
            {
                anyPresent = true;
            }
            else
            {
                allPresent = false;
                missing += s;
                if (c < e - 1)
                    missing += ", ";
            }
        }

        if (anyPresent && !allPresent)
        {
            string message = "Paired rule validation failed. The following elements are missing from this container: " + missing;
            log.Report(40, message, row, tag, "000", "8", "1", bytesCount, charCount, byteOffset);
        }
    }
    
    private void ValidateRequired(ElementLookup lookup, int row, string tag, int bytesCount, int charCount, int byteOffset, ILogEntryWriter log)
    {
        // Passes as soon as one subject is present by breaking out of the loop. The listed text is
        // used only when none was found, and then it names every subject. An empty subject list
        // reports code 41 with an empty list.
        bool anyPresent = false;
        string listed = "";
        int c = sub.GetCount();
        for (int e = 0; e < c; ++e)
        {
            string s = (string)sub.Get(e);
            listed += s;
            if (e < c - 1)
                listed += ", ";

            if (IsPresent(lookup, s))
            {
                anyPresent = true;
                break;
            }
        }
        
        if (!anyPresent)
        {
            string message = "Required rule validation failed. At least one of the following elements must be present in this container: " + listed;
            log.Report(41, message, row, tag, "000", "8", "I9", bytesCount, charCount, byteOffset);
        }
    }
    
    private void ValidateExclusion(ElementLookup lookup, int row, string tag, int bytesCount, int charCount, int byteOffset, ILogEntryWriter log)
    {
        // Breaks at the second present subject and reports code 42; listed then holds only the
        // subjects scanned up to that point.
        bool onePresent = false;
        bool morePresent = false;
        string listed = "";
        int count = sub.GetCount();
        for (int c = 0; c < count; ++c)
        {
            string s = (string)sub.Get(c);
            listed += s;
            if (c < count - 1)
                listed += ", ";

            if (IsPresent(lookup, s))
            {
                if (onePresent)
                {
                    morePresent = true;
                    break;
                }
                
                onePresent = true;
            }
        }
        
        if (morePresent)
        {
            string message = "Exclusion rule validation failed. Only one of the of the following elements can be present in this container: " + listed;
            log.Report(42, message, row, tag, "000", "8", "I12", bytesCount, charCount, byteOffset);
        }
    }
    
    private void ValidateConditional(ElementLookup lookup, int row, string tag, int bytesCount, int charCount, int byteOffset, ILogEntryWriter log)
    {
        // Applies only when the first subject is present. Each later subject must then be present,
        // and the absent ones are listed under code 43. A rule with just one subject never
        // reports.
        if (!IsPresent(lookup, GetFirstSubject()))
        {
            return;
        }

        string missing = "";
        int count = sub.GetCount();
        for (int n = 1; n < count; ++n)
        {
            string s = (string)sub.Get(n);
            if (!IsPresent(lookup, s))
            {
                missing += s;
                if (n < count - 1)
                    missing += ", ";
            }
        }

        if (missing.Length > 0)
        {
            string message = "Conditional rule validation failed. " + GetFirstSubject();
            message = message + " is present, but the following elements are missing from this container: " + missing;
            log.Report(43, message, row, tag, "000", "8", "I12", bytesCount, charCount, byteOffset);
        }
    }
    
    private void ValidateListConditional(ElementLookup lookup, int row, string tag, int bytesCount, int charCount, int byteOffset, ILogEntryWriter log)
    {
        if (!IsPresent(lookup, GetFirstSubject()))
        {
            return;
        }

        // v counts later subjects that are present, and one is enough. With the first subject
        // present and no later subjects, v stays 0 and code 44 is reported with an empty list.
        int v = 0;
        string missing = "";
        int c = sub.GetCount();
        for (int e = 1; e < c; ++e)
        {
            string s = (string)sub.Get(e);
            if (IsPresent(lookup, s))
            {
                v++;
            }
            else
            {
                missing += s;
                if (e < c - 1)
                    missing += ", ";
            }
        }

        if (v < 1)
        {
            string message = "List Conditional rule validation failed. " + GetFirstSubject();
            message = message + " is present, but none of the following elements could be found in this container: " + missing;
            log.Report(44, message, row, tag, "000", "8", "I12", bytesCount, charCount, byteOffset);
        }
    }
    
    private bool IsPresent(ElementLookup lookup, string name)
    {
        // Every check decides presence through this single call on the lookup.
        return lookup.uz(name);
    }
    

    //---PRIVATE CLASS DATA---------------

    private int ruleType;
    /// <summary>
    /// Subject names in insertion order; index 0 is the trigger subject for types 5, 6 and 7.
    /// </summary>
    private ObjectList sub = new ObjectList();
} //End class ElementRuleValidator
}
