/*
 * Three small subclasses fix a value when they are built: iBH passes 0 to e in its constructor and
 * again after its base OF runs, while iBY and iBB pass 1 to Gi.
 */
using System;
namespace talvoria{
    class iBH:iCP
    {
        public iBH(Object owner,Object parent):base(owner,parent){
            e(0);
        }
        public override void OF()
        {
            base.OF();
            e(0);
        }
    }
    class iBY:iCf
    {
        public iBY(Object owner, Object parent) : base(owner, parent)
        {
            Gi(1);
        }
    }
    class iBB:iCO
    {
        public iBB(Object owner, Object parent) : base(owner, parent)
        {
            Gi(1);
        }
    }
}
