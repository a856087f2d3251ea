/*
 * Rebuilds EDI segments from the JSON form one property at a time. Each Advance makes a child
 * state whose number comes from the property name and the parent's number. Each Complete stores
 * the child's result in its parent and returns the parent. Segments, elements and components are
 * created on the way down and filled on the way up. When a meta object, a segment object or an
 * envelope trailer closes, the segment is put in OutputSegment for the handler to collect.
 * Finished states are cleared and kept on a stack owned by the root for reuse.
 */
using System;

namespace Ixvazo
{
  internal sealed class EdiStateMachine
  {
    /// <summary>
    /// State numbers mark positions in the JSON tree. 1 is the interchange object, 6 and 7 the
    /// groups array and a group, 11 and 12 the transaction sets array and a set, 16 and 17 a
    /// segments array and a segment, 2, 8 and 13 meta objects, and 28 a trailer object. 0 is the
    /// root and any property no rule matches.
    /// </summary>
    private int state;
    private EdiStateMachine parent;
    private EdiStateMachine root;
    private Segment3 segment;
    private CompositeElement element;
    private Component2 component;
    /// <summary>
    /// Only the root's pool is used; every other state reaches it through root.
    /// </summary>
    private ObjectList pool;
    private EdiDocumentHandler owner;

    /// <summary>
    /// Segment waiting for ReadDocumentElement, set on a parent or grandparent when a child
    /// completes.
    /// </summary>
    public Segment3 OutputSegment;
    public String TagName = "";
    public String TagValue = "";
    /// <summary>
    /// Delimiters parsed from a meta delimiters property, waiting for LeaveState to apply them.
    /// </summary>
    public DelimiterSet OutputAdvice;

    public void Initialize(EdiStateMachine rootState, EdiDocumentHandler handler)
    {
      this.root = rootState;
      this.pool = new ObjectList();
      this.owner = handler;
    }

    /// <summary>
    /// parent, root, owner and pool are kept, so Complete can still return parent after putting
    /// itself back in the pool.
    /// </summary>
    private EdiStateMachine Clear()
    {
      this.state = 0;
      this.segment = null;
      this.element = null;
      this.component = null;
      this.TagName = "";
      this.TagValue = "";
      this.OutputSegment = null;
      this.OutputAdvice = null;

      return this;
    }

    /// <summary>
    /// Takes the most recently returned state, so reuse is last in, first out; null means a new
    /// state must be made.
    /// </summary>
    private EdiStateMachine TakeFromPool()
    {
      if (this.root.pool.GetCount() > 0)
      {
        int last = this.root.pool.GetCount() - 1;
        EdiStateMachine pooled = (EdiStateMachine)this.root.pool.GetAt(last);
        this.root.pool.RemoveAt(last);
        return pooled;
      }
      return null;
    }

    private void ReturnToPool(EdiStateMachine finished)
    {
      this.root.pool.Add (finished.Clear());
    }

    /// <summary>
    /// Every child is linked to this state and to the shared root and owner before its number is
    /// chosen. A tag that matches no rule leaves the child at 0.
    /// </summary>
    public EdiStateMachine Advance(String tag)
    {
      EdiStateMachine next = TakeFromPool();
      if (next == null)
      {
        next = new EdiStateMachine();
      }
      next.TagName = tag;
      next.root = this.root;
      next.parent = this;
      next.owner = this.owner;

      switch (this.state)
      {
        case 0: 
          // The root's only expected child is the interchange object.
          next.state = 1;
          break;
        case 1: 
          if (tag.Equals(this.owner.MetaTag))
          {
            next.state = 2;
            next.segment = new Segment3();
          }
          else if (tag.Equals(this.owner.FunctionalGroupsTag))
          {
            next.state = 6;
          }
          else if (tag.Equals(this.owner.TransactionSetsTag))
          {
            next.state = 11;
          }
          else if (tag.Equals(this.owner.SegmentsTag))
          {
            next.state = 16;
          }
          else if (this.owner.GetActiveHandler().IsInterchangeTrailer(tag))
          {
            // A property named by the inner handler's interchange trailer tag holds the trailer's
            // fields. Its segment gets the "/Interchange" tag the writer side recognises.
            next.state = 28;
            next.segment = new Segment3();
            next.segment.SetCachedValue("/Interchange");
          }
          break;
        case 2: 
          if (tag.Equals(this.owner.TypeTag))
          {
            next.state = 3;
          }
          else if (tag.Equals(this.owner.DelimitersTag))
          {
            next.state = 4;
          }
          else
          {
            // Any other meta property is read as an envelope field named by its key.
            next.state = 5;
            next.element = new CompositeElement();
            next.element.SetName(tag);
          }
          break;
        case 5: 
        case 10: 
        case 15: 
        case 20: 
          // Inside an element, type turns it into a composite and value carries a simple element's
          // text.
          if (tag.Equals(this.owner.TypeTag))
          {
            next.state = 24;
          }
          else if (tag.Equals(this.owner.ValueTag))
          {
            next.state = 23;
          }
          break;
        case 6: 
          // Array items arrive with an empty name, and only those become group objects; the same
          // rule applies to transaction set and segment arrays.
          if (tag.Length == 0)
          {
            next.state = 7;
          }
          break;
        case 7: 
          if (tag.Equals(this.owner.MetaTag))
          {
            next.state = 8;
            next.segment = new Segment3();
          }
          else if (tag.Equals(this.owner.TransactionSetsTag))
          {
            next.state = 11;
          }
          else if (this.owner.GetActiveHandler().IsGroupTrailer(tag))
          {
            next.state = 28;
            next.segment = new Segment3();
            next.segment.SetCachedValue("/FunctionalGroup");
          }
          break;
        case 8: 
          if (tag.Equals(this.owner.TypeTag))
          {
            next.state = 9;
          }
          else
          {
            next.state = 10;
            next.element = new CompositeElement();
            next.element.SetName(tag);
          }
          break;
        case 11: 
          if (tag.Length == 0)
          {
            next.state = 12;
          }
          break;
        case 12: 
          if (tag.Equals(this.owner.MetaTag))
          {
            next.state = 13;
            next.segment = new Segment3();
          }
          else if (tag.Equals(this.owner.SegmentsTag))
          {
            next.state = 16;
          }
          else if (this.owner.GetActiveHandler().IsTransactionTrailer(tag))
          {
            next.state = 28;
            next.segment = new Segment3();
            next.segment.SetCachedValue("/TransactionSet");
          }
          break;
        case 13: 
          if (tag.Equals(this.owner.TypeTag))
          {
            next.state = 14;
          }
          else
          {
            next.state = 15;
            next.element = new CompositeElement();
            next.element.SetName(tag);
          }
          break;
        case 16: 
        case 22: 
          if (tag.Length == 0)
          {
            next.state = 17;
            next.segment = new Segment3();
          }
          break;
        case 17: 
        case 28: 
          // A desc property leaves the child at 0, so descriptions written by the handler are
          // skipped when reading.
          if (tag.Equals(this.owner.TypeTag))
          {
            next.state = 18;
          }
          else if (!tag.Equals(this.owner.DescTag))
          {
            if (tag.Equals(this.owner.NameTag))
            {
              next.state = 19;
            }
            else
            {
              next.state = 20;
              next.element = new CompositeElement();
              next.element.SetName(tag);
            }
          }
          break;
        case 21: 
          // Each child of a loop object is handled like a segments array, so its segments come out
          // as ordinary segments in document order.
          next.state = 22;
          break;
        case 25: 
          if (!tag.Equals(this.owner.DescTag))
          {
            // In a composite each property name is a component, and that name is stored as the
            // component's raw value.
            next.component = new Component2();
            next.component.SetRawValue(tag);
            next.state = 26;
          }
          break;
        case 26: 
          if (tag.Equals(this.owner.ValueTag))
          {
            next.state = 27;
          }
          break;
      }
      return next;
    }

    public EdiStateMachine Complete()
    {
      switch (this.state)
      {
        case 3:
          ExpectType("Interchange");
          // The type property of an envelope meta object becomes the segment's tag.
          this.parent.segment.SetCachedValue(this.TagValue);
          break;
        case 4:
          // The "UNA" prefix is put back. ParseServiceStringAdvice reads positions 3 to 7, so text
          // under eight characters is ignored; ":+.?*'" becomes "UNA:+.?*'".
          String advice = "UNA" + this.TagValue;
          if (advice.Length >= 8)
          {
            DelimiterSet delimiters = new DelimiterSet();
            EdifactSyntaxHandler.ParseServiceStringAdvice(advice, delimiters);
            this.parent.OutputAdvice = delimiters;
          }
          break;
        case 9: 
          ExpectType("FunctionalGroup");
          this.parent.segment.SetCachedValue(this.TagValue);
          break;
        case 14: 
          ExpectType("TransactionSet");
          this.parent.segment.SetCachedValue(this.TagValue);
          break;
        case 18: 
          // A type of "Loop" drops the segment and turns the parent into a loop container, state
          // 21.
          if (this.TagValue.Equals("Loop"))
          {
            this.parent.segment = null;
            this.parent.state = 21;
          }
          else
          {
            ExpectType("Segment");
          }
          break;
        case 19: 
          this.parent.segment.SetCachedValue(this.TagValue);
          break;
        case 5: 
        case 10: 
        case 15: 
        case 20: 
        case 25: 
          // Elements are added when they close, so field order follows the JSON property order;
          // state 25 is an element that a type property turned into a composite.
          this.parent.segment.AddField(this.element);
          break;
        case 23: 
          this.parent.element.SetValue(this.TagValue);
          break;
        case 27: 
          this.parent.component.SetValue(this.TagValue);
          break;
        case 26: 
          this.parent.element.AddComponent(this.component);
          break;
        case 24: 
          ExpectType("Composite");
          // The element is switched to composite, so its later properties are read as components.
          this.parent.state = 25;
          break;
        case 2: 
        case 8: 
        case 13: 
        case 17: 
          // Closing a meta or segment object publishes the finished segment to the parent.
          this.parent.OutputSegment = this.segment;
          break;
        case 28: 
          // A trailer is published on the grandparent, the array or root around the envelope
          // object. When that object then closes, its parent already holds a segment, so no bare
          // end marker is added.
          this.parent.parent.OutputSegment = this.segment;
          break;
        case 12: 
          // Without a trailer, closing the envelope object still yields an end marker that carries
          // only the neutral tag.
          if (this.parent.OutputSegment == null)
          {
            this.parent.OutputSegment = CreateTransactionSetEnd();
          }
          break;
        case 7: 
          if (this.parent.OutputSegment == null)
          {
            this.parent.OutputSegment = CreateGroupEnd();
          }
          break;
        case 1: 
          if (this.parent.OutputSegment == null)
          {
            this.parent.OutputSegment = CreateInterchangeEnd();
          }
          break;
      }

      // The state is cleared and pooled before parent is returned; Clear leaves parent unchanged.
      ReturnToPool(this);
      return this.parent;
    }

    private void ExpectType(String typeName)
    {
    }

    private Segment3 CreateTransactionSetEnd()
    {
      Segment3 endSegment = new Segment3();
      endSegment.SetCachedValue("/TransactionSet");
      return endSegment;
    }

    private Segment3 CreateGroupEnd()
    {
      Segment3 endSegment = new Segment3();
      endSegment.SetCachedValue("/FunctionalGroup");
      return endSegment;
    }

    private Segment3 CreateInterchangeEnd()
    {
      Segment3 endSegment = new Segment3();
      endSegment.SetCachedValue("/Interchange");
      return endSegment;
    }
  }
}
