namespace talvoria {

using System;

	/**
	 * <p>This class gives the exact properties of rule/segment structure of the
	 * X12 envelope segments.</p>
	 */
internal sealed class RTw : RiR {

  /** <p>Index of the ISA control number.</p> */
  private const int ISA_INDEX = 12;

  /** <p>Index of the GS control number.</p> */
  private const int GS_INDEX = 5;

  /** <p>Index of the protocol label.</p> */
  private const int PROTOCOL_INDEX = 0;

  /** <p>Index of the ST control number.</p> */
  private const int ST_INDEX = 1;

  public  RTw()
  {
    this.repeatActive = false;
    this.strictLength = true;
    this.ignoreLength = false;
    this.allowBlankComponentSeparator = true;
    this.initializeLabels();
    this.setupRules();
  }

  public  RTw(bool repeat) 
  {
    this.repeatActive = repeat;
    this.strictLength = true;
    this.ignoreLength = false;
    this.allowBlankComponentSeparator = true;
    this.initializeLabels();
    this.setupRules();
  }

  public void c(bool repeat)
  {
    base.Oi();

    this.parser.v(null);

    this.repeatActive = repeat;
    this.strictLength = true;
    this.ignoreLength = false;
    this.allowBlankComponentSeparator = true;
  }

  public bool J()
  {
    return this.repeatActive;
  }

  public void M(bool repeat)
  {
    this.repeatActive = repeat;
  }

  public bool p()
  {
    return this.strictLength;
  }

  public void X(bool s)
  {
    this.strictLength = s;
  }

  public bool e()
  {
    return this.ignoreLength;
  }

  public void o(bool ig)
  {
    this.ignoreLength = ig;
  }

  public bool n()
  {
    return this.allowBlankComponentSeparator;
  }

  public void I(bool allow)
  {
    this.allowBlankComponentSeparator = allow;
  }

  public override void VH(bool ret)
  {
    if(ret != this.g())
    {
      base.VH(ret);
      this.setupRules();
    }
  }
    
  public override int OG()
  {
    return 0;

  }

  /** <p>This method sets the default separators of the given separator set.</p> */
  public override void Vk(Rsj es)
  {
    es.c('*');

    es.X('~');

    es.o('>');

    es.B('^');

    es.f('\0');
  }
    
  /** <p>This method is used to clear the processing status stored in this
   * class*/
  public override void OV()
  {
    base.OV();
    this.parser.M();
    
    this.repeatActive = false;
    this.ignoreLength = false;
    this.allowBlankComponentSeparator = true;
  }

  /** <p>This method is used to retrieve the ISA label */
  public override string VP(iCN es)
  {
    return es.z(ISA_INDEX);
  }

  /** <p>This method is used to retrieve the GS label */
  public override string Vd(iCN es)
  {
    return es.z(GS_INDEX);
  }

  /** <p>This method is used to retrieve the ST label */
  public override string VS(iCN es)
  {
    return es.z(ST_INDEX);
  }

  /**<p> This method returns the protocol label of the segment.*/
  public override string Vm(iCN es)
  {
    return es.z(PROTOCOL_INDEX);
  }

  public override void VG(iCN es) 
  {
    if("GS".Equals(es.D()))
    {
      if(es.M() <= 7)
      { 
        throw new RBi(1101,
            "Invalid segment: Missing elements in GS. Cannot parse version value.");
      }

      this.Vj(es.s(7).h());
    }
    else if("ISA".Equals(es.D()))
    {
      if(es.M() < 16)
      {
        throw new RBi(1102,
                "Invalid segment: Missing elements in ISA or ISA too short.");
      }

      //Validate element lengths in strict mode
      if(this.strictLength)
      {
        for(int i = 0; i < es.M(); i++)
        {
          iBQ e = es.s(i);

          RGN ree = (RGN) e.w();

          if(ree != null)
          {
            String value = e.h();
            
            
            if(value.Length > ree.rj() || 
                (!this.ignoreLength && value.Length < ree.L()))
            {
              String mesg = "Value for field " + ree.v() + " has length (" + value.Length + 
                  ") outside of range [" + ree.L() + "," + ree.rj() + "].";
              throw new RBi(1099, mesg);
            }
          }

        }
      }

      //Check Date and TIME
      String date = es.s(8).h();

      if(date.Length != 6 || !Rim.Y(date) || !Rim.h(date, ""))
      {
        throw new RBi(1103, "ISA09 contains invalid date.");
      }
      
      String time = es.s(9).h();

      if(time.Length != 4 || !Rim.Y(time) || !Rim.h(time, ""))
      {
        throw new RBi(1104, "ISA10 contains invalid time.");
      }
    }
  }

  public override bool Ou() 
  {
    String version = this.Ob();

    if(Rim.q(version))
    {
      return false;
    }

    return Rim.f(version) >= 402;
  }

  /** <p> Parses an 'ISA' segment.
   * <p>
   * <p> An ISA segment is always at fixed position, i.e. for a given version
   * of X12, ISA is of fixed length and all the ISA elements are of fixed
   * lengths and in same order. Therefore this method uses the ISA rule
   * defined in this class.
   * @param bufStream Read the input from this stream.
   * @param header X12 header. This must start with 'ISA'.*/
  public override iCN VA(RiG bufStream, String header) 
  {
    
    if(!header.StartsWith("ISA", StringComparison.Ordinal))
    {
      throw new RBi(1003, "Did not find ISA segment");
    }

    // parse ISA
    char elemSep = header[3];
    Rsj es = new Rsj();

    //Handle the case had '\n' or '\r' is the segment terminator
    char segSep = header[header.Length - 1];
    if(segSep == '\r' || segSep == '\n')
    {
      segSep = '\0';
    }

    es.Gx(base.h());
    es.c(elemSep);
    es.X(segSep);
    es.o('\0');
    es.B('\0');

    RTk rule = this.VV("ISA");
      
    //Initialize parser
    this.parser.c();
    this.parser.B(es);
    this.parser.uC(rule);
    this.parser.h(bufStream, header);
    this.parser.EW();

    iCN segment = this.parser.w();
    
    //set the component separator from ISA16
    if(segment.M() >= 16)
    {
      iBQ ent = segment.s(segment.M() - 1);
      String ent16 = ent.h();
      
      char ent16Ch = ent16.Length > 0 ? ent16[0] : '\0';
      
      if(!this.allowBlankComponentSeparator
          && (ent16Ch == ' '))
      {
        ent16Ch = '\0'; 
      }
      
      es.o(ent16Ch);
      
      ent = segment.s(11);
        
      this.Vj(ent.h());
      
      int version = 401;
      
      try
      {
        version = Rim.f(this.Ob());
      }
      catch(Exception)
      {
      }

      //Set the repetition separator for 404 & higher
      if(version >= 404)
      {
        if(this.repeatActive)
        {
          ent = segment.s(10);

          if(ent.U() != 'U')
          {
            es.B(ent.U());
          }
        }
      }

      this.Vb(es);
            
    }
    else
  	{
      segment.n("ISA");
  	}
    
    return segment;
  }
    
  /** <p> Returns the rule object corresponding to the given envelope segment.</p>
   * @param segName Segment name for which the predefined rules are
   * required.*/
  public override RTk VV(String segName) 
  {

    if("ISA".Equals(segName))
    {
      return this.isaRule;
    }

    if("GS".Equals(segName))
    {
      return this.gsRule;
    }

    if("GE".Equals(segName))
    {
      return this.geRule;
    }

    if("IEA".Equals(segName))
    {
      return this.ieaRule;
    }

    return null;
  }
    
  public override String Ox()
  {
  	return "";
  }
    
  /** <p>This method sets the ISA rule and default values to a given segment.</p>*/
  public override void Vu(iCN es) 
  {
    es.J(this.VV("ISA"));
    es.q(15, base.h().D().ToString() ?? "");
    es.q(10, "U");
  }

  public override void Vx(iCN es) 
  {

    es.J(this.VV("GS"));
    es.q(7, this.Ob());
  }
    
  public override void Ql(RTf envelope, String version, iCN st) 
   {

    if(envelope != null)
    {
      st.J(envelope.B(0));
    }
    else
    {
      st.n("ST");
    }

    st.q(0, version);
  }

  /** <p>This method checks that the control number of the given segment
   * can be modified.
   * @param es Segment to check
   */
  public override void Vi(iCN es) 
  {
    if(K(es.D()))
    {
      if (!es.w(ISA_INDEX))
      {
        throw Rim.mY(es.f(), "Control Number");
      }
    }
    else if(I(es.D()))
    {
      if (!es.w(GS_INDEX))
      {
        throw Rim.mY(es.f(), "Control Number");
      }
    }
    else if(g(es.D()))
    {
      if (!es.w(ST_INDEX))
      {
        throw Rim.mY(es.f(), "Control Number");
      }
    } 	  
  }

    /** <p>This method is used to define the elements of the given envelope
     * segment rule.</p> */
    private void createRule(String segment, RTk rule)
    {
        rule.U(segment);
        rule.B(segment);

        if(Rim.U(segment, "ISA"))
        {
            defineElement(rule, "ISA01", 1, 2, 2, false, "Authorization Information Qualifier");
            defineElement(rule, "ISA02", 3, 10, 10, false, "Authorization Information");
            defineElement(rule, "ISA03", 1, 2, 2, false, "Security Information Qualifer");
            defineElement(rule, "ISA04", 3, 10, 10, false, "Security Information");
            defineElement(rule, "ISA05", 1, 2, 2, false, "Interchange ID Qualifier");
            defineElement(rule, "ISA06", 1, 15, 15, false, "Interchange Sender ID");
            defineElement(rule, "ISA07", 1, 2, 2, false, "Interchange ID Qualifier");
            defineElement(rule, "ISA08", 1, 15, 15, false, "Interchange Receiver ID");
            defineElement(rule, "ISA09", 5, 6, 6, false, "Interchange Date");
            defineElement(rule, "ISA10", 6, 4, 4, false, "Interchange Time");
            defineElement(rule, "ISA11", 1, 1, 1, false, "Interchange Control Standards Identifier");
            defineElement(rule, "ISA12", 1, 5, 5, false, "Interchange Control Version Number Code");
            defineElement(rule, "ISA13", 4, 9, 9, false, "Inter Control Number");
            defineElement(rule, "ISA14", 1, 1, 1, false, "Acknowlegment Requested Code");
            defineElement(rule, "ISA15", 1, 1, 1, false, "Interchange Usage Indicator Code");
            defineElement(rule, "ISA16", 1, 1, 1, false, "Component Element Separator");
            return;
        }

        if(Rim.U(segment, "GS"))
        {
            defineElement(rule, "GS01", 1, 2, 2, false, "Functional Identifier Code");
            defineElement(rule, "GS02", 1, 2, 15, false, "Application Sender's Code");
            defineElement(rule, "GS03", 1, 2, 15, false, "Application Receiver's Code");
            defineElement(rule, "GS04", 5, 8, 8, false, "Date");
            defineElement(rule, "GS05", 6, 4, 8, false, "Time");
            defineElement(rule, "GS06", 4, 1, 9, false, "Group Control Number");
            defineElement(rule, "GS07", 1, 1, 2, false, "Responsible Agency Code");
            defineElement(rule, "GS08", 1, 1, 12, false, "Version / Release / Industry Identifier Code");
            return;
        }

        if(Rim.U(segment, "GE"))
        {
            defineElement(rule, "GE01", 4, 1, 6, false, "Number of Transaction Sets Included");
            defineElement(rule, "GE02", 4, 1, 9, false, "Group Control Number");
            return;
        }

        if(Rim.U(segment, "IEA"))
        {
            defineElement(rule, "IEA01", 4, 1, 5, false, "Number of Included Functional Groups");
            defineElement(rule, "IEA02", 4, 9, 9, false, "Interchange Control Number");
        }
    }

    /** <p>This method is used to define a given element of a segment rule.
     * @param rule Rule receiving the element.
     * @param name Name of the element.
     * @param type Data type of the element.
     * @param minLength Minimum length allowed for this element.
     * @param maxLength Maximum length allowed for this element.
     * @param optional Whether the element is optional.
     * @param description Description of the element.
     * */
    private void defineElement(RTk rule, String name, int type, int minLength, int maxLength, bool optional, String description)
    {
        rule.Y(name, type, minLength, maxLength, optional, description);

        if(this.g())
        {
            Rii.h(0, (RGN) rule.J(rule.B() - 1), description);
        }
    }

    private void initializeLabels()
    {
    	this.G = new String[] {
            "ISA", "GS", "ST", "SE", "GE", "IEA"
        };
    }

    /** <p>This method is used to form the X12 envelope rules, creating specific
    * rules for ISA, GS, GE and IEA segments.*/
    private void setupRules()
    {
        this.isaRule.v();
        this.gsRule.v();
        this.geRule.v();
        this.ieaRule.v();

        createRule("ISA",this.isaRule);
        createRule("GS",this.gsRule);
        createRule("GE",this.geRule);
        createRule("IEA",this.ieaRule);
    }

    private RTV parser = new RTV();
    
    private RTk isaRule = new RTk();
    private RTk gsRule = new RTk();
    private RTk geRule = new RTk();
    private RTk ieaRule = new RTk();
    
    private bool repeatActive;
    
    private bool strictLength;
    private bool ignoreLength;
    private bool allowBlankComponentSeparator;

}
}
