namespace talvoria
{
    internal sealed class iRO
    {
        public const int u = 0;
        public const int O = 1;
        public const int q = 2;
        public const int H = 4;
        public const int W = 8;
        public const int ceb = 256;
        public const int cec = 512;
        public const int t = 1024;
        public const int ced = 2048;
        public const int cee = 65536;
        public const int V = 131072;
        public const int a = 262144;
        public const int k = 524288;
        public const int e = 1048576;
        public const int G = 2097152;
        public const int cef = 4194304;
        public const int r = 8388608;
        public const int ceg = 16777216;
        public const int B = 33554432;
        public const int p = 67108864;
        public const int l = 134217728;
        public const int ceh = 268435456;
        public const int m = 536870912;
        public const int x = 1073741824;
        public const int cei = -1;

        // define private properties
        private long recordCount = 0;
        private bool endOfRecords = false;

        /// <summary>
        /// The ID of the user or group
        /// </summary>
        private RBx memberId = new RBx();

        /// <summary>
        /// The permission mask applied to the user or group.
        /// </summary>
        private RBx mask = new RBx();

        /// <summary>
        ///	Specifies whether the member is a user or a group.
        /// </summary>
        private RBx memberIsUser = new RBx();

        /// <summary>
        /// Specifies whether the member is from an external security provider.
        /// </summary>
        private RBx memberGlobal = new RBx();

        /// <summary>
        /// "Login" if a member is a user, or "Name" if a member is a group.
        /// </summary>
        private RBx memberName = new RBx();

        public iRO() : base()
        {
            recordCount = 0;
            endOfRecords = false;
        }

        // returns the ID of the user or group
        public string T()
        {
            return this.memberId.f();
        }

        // returns the permission mask applied to the user or group.
        public string J()
        {
            return this.mask.f();
        }

        // returns whether the member is a user or a group
        public string M()
        {
            return this.memberIsUser.f();
        }

        // returns the login of a user or the name of a group
        public string Y()
        {
            return this.memberName.f();
        }

        // specifies whether the member is from an external security provider
        public string L()
        {
            return this.memberGlobal.f();
        }

        // returns the number of records
        public long s()
        {
            return recordCount;
        }

        // returns the end status of the records
        public bool n()
        {
            return endOfRecords;
        }

        // sets the ID of the user or group
        public void f(string value)
        {
            this.memberId.q(value);
        }

        // sets the permission mask
        public void X(string value)
        {
            this.mask.q(value);
        }

        // sets whether the member is a user or a group
        public void c(string value)
        {
            this.memberIsUser.q(value);
        }

        // sets whether the member is from an external security provider
        public void o(string value)
        {
            this.memberGlobal.q(value);
        }

        // sets the login or name of the member
        public void I(string value)
        {
            this.memberName.q(value);
        }

        // sets the number of records
        public void U(long value)
        {
            recordCount = value;
        }

        // sets the end status of the records
        public void D(bool value)
        {
            this.endOfRecords = value;
        }

        // cloning this object
        public object v()
        {
            iRO copy = (iRO)this.MemberwiseClone();
            copy.memberId = new RBx();
            copy.memberId.q(memberId.f());
            copy.mask = new RBx();
            copy.mask.q(mask.f());
            copy.memberIsUser = new RBx();
            copy.memberIsUser.q(memberIsUser.f());
            copy.memberGlobal = new RBx();
            copy.memberGlobal.q(memberGlobal.f());
            copy.memberName = new RBx();
            copy.memberName.q(memberName.f());
            return copy;
        }
    }
}
