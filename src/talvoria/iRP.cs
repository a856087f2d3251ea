namespace talvoria
{
    // this class provides a logical abstraction from the directory web service
    internal sealed class iRP : iRG
    {
        private readonly iRB owner;

        public iRP(object parent, object context) : base(parent, context)
        {
            if (parent is iRB)
            {
                this.owner = (iRB)parent;
            }

            try
            {
                h();
            }
            catch (RBi)
            {
                // compensating for error on instantiation
                // just to activate the error property's objects
            }
        }

        ///////////////////////////////////////////////////
        // methods
        // this routine initializes this object
        public void h()
        {
        }

        // This method retreives a collection of permissions from Dir WebService
        public void c(string objectName, string objectType)
        {
            RBx resultPath = new RBx();
            RBx path = new RBx();
            RBx memberId = new RBx();
            RBx memberName = new RBx();
            int mask = 0;
            bool isUser = false;
            bool isGlobal = false;

            // first chance: prepare SOAP envelope's body
            this.c();
            this.R("GetPermissionCollection", "directory/", resultPath);

            // second chance:
            // Directory Admin WebService Request variables, this variables are declared
            // at the SOAPBodyType level
            this.ii("objectName", objectName);
            this.ii("objectType", objectType);

            // activate SOAP request
            this.uN(this.cbm.f());

            path.q(resultPath.f());
            path.f("/GetPermissionCollection/Permissions");
            this.IJ(path.f());


            for (int count = this.ya(), index = 0; index < count; index++)
            {
                memberId.w();
                memberName.w();
                mask = 0;
                isUser = false;
                isGlobal = false;
                path.q(resultPath.f());
                path.f("/GetPermissionCollection/Permissions/[");
                path.o(index + 1);
                path.f("]");
                this.IJ(path.f());
                memberId.f(this.ue("MemberID"));
                memberName.f(this.ue("UserLogin"));
                mask = this.uF("Mask");
                isUser = this.ut("MemberIsUser");
                isGlobal = this.ut("MemberGlobal");
                if (memberName.n() == 0) memberName.f(this.ue("GroupName"));

                this.U(memberId.f(), mask, isUser, isGlobal, memberName.f());
            }

            ((RHH)this).c();
        }

        // passing each permission to a higher level in object hierarchy
        public void U(string memberId, int mask, bool isUser, bool isGlobal, string memberName)
        {
            if (this.owner != null)
            {
                this.owner.tb(memberId, mask, isUser, isGlobal, memberName);
            }
        }

        // bubbling error feedback to a higher level in object hierarchy
        public override void FG(int code, string message)
        { // catching generic passback from abstract class iRG
            if (this.owner != null)
            {
                this.owner.kx(code, message);
            }
        }

        protected internal override string QZ(RHB property)
        {
            return base.QZ(property);
        }
    }
}
