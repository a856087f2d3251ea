/*
 * Splits raw header text into a list of iks name/value pairs, joins folded lines, and formats such
 * a list back into text. An instance keeps the text set by B apart from the parsed list, which
 * changes only when s() reparses it; the string constructor does both steps. The static methods
 * work on any RCi list: U parses, D formats, T, p and v look fields up by name, and U(string)
 * unfolds text.
 */
using System;
namespace talvoria {
/* Parses and formats message header fields. */
internal sealed class ifT
{
    private static bool IsBlank(char c) { return c == ' ' || c == '\t'; }
    private string text = "";
  private RCi headers = new RCi();
    internal ifT() { }
    internal ifT(string header)
  {
    B(header);
    this.s();
  }
    /// <summary>
    /// Only stores the text; n, s(int) and J keep showing the last parse until s() runs.
    /// </summary>
    public void B(string header)
    {
        text = header;
  }
    public int n()
    {
        return headers.T();
  }
    public string s(int index)
    {
        return ((iks)headers.v(index)).U();
  }
    public string J(int index)
    {
        return ((iks)headers.v(index)).T();
  }
    public void s() 
    {
        U(headers, text);
  }
    /// <summary>
    /// Returns the text before the first colon, or the whole line when there is none, e.g.
    /// "Subject: hi" gives "Subject"; null, empty and continuation lines give "".
    /// </summary>
    internal static string R(string line) 
    {
        if(line == null || line.Length == 0 || IsBlank(line[0]))
    {
            return "";
    }
        int i = line.IndexOf(':');
        if(i == -1)
    {
            i = line.Length;
    }
        return RHz.Nv(line, 0, i);
  }
    /// <summary>
    /// Takes the value after the first ": ", else after the first ":", else returns ""; "A: b" and
    /// "A:b" both give "b". A line starting with a blank is returned whole.
    /// </summary>
    internal static string X(string line) 
    {
        if(line == null || line.Length == 0 || IsBlank(line[0]))
    {
            return RHz.IM(line, 0);
    }
        int i = line.IndexOf(": ", StringComparison.Ordinal);
        if(i != -1)
        {
            return RHz.IM(line, i + 2);
        }
    i = line.IndexOf(':');
        if(i != -1)
    {
            return RHz.IM(line, i + 1);
    }
    return "";
  }
    public static void U(RCi headers, string text) { U(headers, text, null); }
    public static void U(RCi headers, string text, string[] errors)
  {
        // Clearing first means null or empty text leaves the list empty, not unchanged.
        headers.Clear();
        if(text == null || text.Length == 0)
    {
            return;
    }
        int pos = 0;  /* Beginning of current interval */
        while(pos < text.Length)
    {
            string str = "";
            while(pos < text.Length)
            {
                /* Find next line break after the current interval */
                int crlf = text.IndexOf("\r\n", pos, StringComparison.Ordinal);
                if(crlf == -1)
        {
                    int start = pos;
          pos = text.Length;
          /* if there are characters at the end of the string... */
                    str += RHz.IM(text, start);
          break;
        }
                else
        {
                    str += RHz.Nv(text, pos, crlf);
                    pos = crlf + 2;  /* Skip CR,LF */
                    if(pos == text.Length)
          {
                        break;
          }
                    if(!IsBlank(text[pos]))
          {
                        break;
          }
                    str += "\r\n";  /* add folded line */
        }
      }
            // Empty lines produce no field.
            if(str.Length == 0)
      {
                continue;
      }
            int j;
            bool inQuotes;
            /* Parse field-name */
            for(j = 0, inQuotes = false; j < str.Length; j++){
                char ch = str[j];
                if(ch == '"'){
          inQuotes = !inQuotes;
        }
                if(ch == ':' && !inQuotes){
                    break;
                }
      }
    // Lines without an unquoted colon are skipped; each one overwrites errors[0], so only the
    // latest is kept.
    if(j >= str.Length){
                if(errors != null)
        {
                    errors[0] = "Invalid header line '" + str + "'.";
                }
                continue;
      }
            string name = RHz.Nv(str, 0, j++).Trim();
            for(; j < str.Length; j++)
            {
                if(!IsBlank(str[j]))
        {
                    break;
        }
      }
            string value = RHz.IM(str, j).Trim();
            // An empty name is added to the value of the last field; when no field has been
            // parsed yet, it is kept as a field with an empty name.
            if(name.Length == 0 && headers.T() > 0)
            {
                ((iks)headers.c()).T(value);
            }
            else
            {
                headers.T(new iks(name, value));
            }
    }
  }

    /// <summary>
    /// Writes "name: value" plus CRLF per field; a field with an empty name becomes a leading
    /// space, its value and CRLF.
    /// </summary>
    public static string D(RCi headers) 
    {
        string result = "";
        for(int i = 0; i < headers.T(); i++)
    {
            iks ks = (iks)headers.v(i);
            if(ks.U().Length > 0)
      {
                result += ks.U() + ":";
      }
            result += " " + ks.T() + "\r\n";
    }
        return result;
  }
    public static bool T(RCi headers, string name) 
    {
        for(int i = 0; i < headers.T(); i++)
    {
            if(((iks)headers.v(i)).f(name))
      {
                return true;
      }
    }
        return false;
  }
    /// <summary>
    /// Returns the first field that iks.f accepts for the name, or null when headers is null or
    /// nothing matches.
    /// </summary>
    public static iks p(RCi headers, string name) 
    {   
        if(headers == null)
    {
            return null;
    }
        for(int i = 0; i < headers.T(); i++)
    {
            iks ks = (iks)headers.v(i);
            if(ks.f(name))
      {
                return ks;
      }
    }
        return null;
  }
    /* returns an empty string if no match */
    public static string v(RCi headers, string name) 
    {
        iks ks = p(headers, name);
        if(ks != null)
        {
            return ks.T();
        }
        return "";
    }
    /// <summary>
    /// Drops each CRLF followed by a space or tab, keeping the blank, keeps other CRLFs, and drops
    /// a final CRLF; "a\r\n b\r\nc" becomes "a b\r\nc".
    /// </summary>
    public static string U(string text) 
	{
        string result = "";
        int i = 0;
        while(i < text.Length)
    {
            int crlf = text.IndexOf("\r\n", i, StringComparison.Ordinal);
            if(crlf < 0)
      {
                result += RHz.IM(text, i);
                i = text.Length;
      }
            else
      {
                result += RHz.Nv(text, i, crlf);
                i = crlf + 2;  /* Skip CR, LF */
                if(i < text.Length && !IsBlank(text[i]))
        {
                    result += "\r\n";  /* add line break back */
        }
      }
    }
    return result;
    }
}
}
