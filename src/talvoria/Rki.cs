namespace talvoria {
    /// <summary> Handles XML events and suppresses output according to configured filters.
    /// </summary>
    internal class Rki:Rks {
        
        /// <summary>Stack of element contexts</summary>
        private RCi machines = new RCi();
        /// <summary>List of the filters</summary>
        private RCi filters = new RCi();
        /// <summary>Name of the matched filter</summary>
        private RBx matchedFilter = new RBx();
        
        /// <summary>The filter mode</summary>
        private int filterMode;

        public Rki(System.Object owner, System.Object source):base(owner, source) {
            try {
                NS();
            }
            catch (RBi) {
            }
        }
        
        /// <summary>Returns the names of the filters as a comma-separated string</summary>
        public System.String v() {
            ifo.w();
            for (int index = 0; index < filters.T(); index++) {
                RmC filter = (RmC) filters.s(index);
                if (ifo.n() > 0) {
                    ifo.f(",");
                }
                ifo.f(filter.h());
            }
            return ifo.f();
        }

        /// <summary>If a filter has matched, this is its name</summary>
        public System.String M() {
            return matchedFilter.f();
        }
        
        /// <summary> Returns the filter mode.</summary>
        public int U() {
            return filterMode;
        }
        
        /// <summary> Set the list of filters to apply.</summary>
        /// <param name="value">This may be a single filename or a comma-separated list.
        /// </param>
        public void h(System.String value) {
            RBP parts = new RBP();
            this.s(value, ",", parts);
            filters.Clear();
            for (int index = 0; index < parts.s(); index++) {
                RmC filter = new RmC();
                filter.M(parts.L(index));
                filters.Add(filter);
            }
        }

        /// <summary> Sets the filter mode.</summary>
        public void e(int value) {
            filterMode = value;
        }

        /// <summary> Retrieves the context count.</summary>
        /// <returns> The count value.
        /// </returns>
        public int B() {
            return machines.T();
        }
        
        /// <summary> Looks up data in the active context.</summary>
        /// <param name="path">Data path to retrieve.
        /// </param>
        public System.String v(System.String path) {
            ifo.w();
            if (machines.T() > 0) {
                this.L().s(path, ifo);
            }
            return ifo.f();
        }

        /// <summary> Looks up data in the context stack, starting at the active context
        /// or at its parent.
        /// </summary>
        /// <param name="path">Data path to retrieve.
        /// </param>
        /// <param name="includeActive">true starts at the active context, false at its parent.
        /// </param>
        public System.String v(System.String path, bool includeActive) {
            int index;
            
            ifo.w();
            for (index = includeActive?machines.T() - 1:machines.T() - 2; index >= 0; index--) {
                if (((Rmj) machines.s(index)).e(path, ifo)) {
                    return ifo.f();
                }
            }
            
            return ifo.f();
        }

        /// <summary> Looks up data in the context stack, starting at the given depth. </summary>
        /// <param name="path">Data path to retrieve.
        /// </param>
        /// <param name="depth">The index of the first context to search.
        /// </param>
        public System.String M(System.String path, int depth) {
            int index;
            
            ifo.w();
            for (index = depth; index >= 0; index--) {
                if (((Rmj) machines.s(index)).e(path, ifo)) {
                    return ifo.f();
                }
            }
            
            return ifo.f();
        }
        
        public void D(RBP target) {
            for (int index = machines.T() - 2; index >= 0; index--) {
                ((Rmj) machines.s(index)).g(target, true);
            }
        }
        
        /// <summary> Retrieves the active context.</summary>
        public Rmj L() {
            if (machines.T() == 0) {
                return null;
            }
            return (Rmj) machines.c();
        }
        
        private void CollectVariables(RBP names, RBP values) {
            for (int count = env.T(), index = 0; index < count; index++) {
                RBx name = new RBx();
                iNQ variable = (iNQ) env.s(index);
                System.String prefix = variable.v();
                System.String key = variable.h();
                System.String value = variable.D();
                name.q(prefix);
                if (name.n() > 0) {
                    name.f(":");
                }
                name.f(key);
                names.p(name.f());
                values.p(value);
            }
        }

        /// <summary> Prepares a new context.</summary>
        private void InitMachine(Rmj machine, System.String value) {
            RBP names = new RBP();
            RBP values = new RBP();
            
            machine.q(value);
            CollectVariables(names, values);
            for (int index = 0; index < names.s(); index++) {
                System.String name = names.L(index);
                System.String variableValue = values.L(index);
                if (jt(name, "")) {
                    machine.o(name, variableValue);
                }
                else {
                    machine.X(name, variableValue);
                }
            }
        }
        
        /// <summary> Updates each filter with the new context and checks whether one of them matches.
        /// </summary>
        /// <param name="machine">The context we want to check.
        /// </param>
        private bool MatchFilters(Rmj machine) {
            int index;
            for (index = 0; index < filters.T(); index++) {
                Rmj parent = machines.T() < 2?null:(Rmj) machines.s(machines.T() - 2);
                ((RmC) filters.s(index)).c(parent, machine);
            }
            if (matchedFilter.n() > 0) {
                return false;
            }
            for (index = 0; index < filters.T(); index++) {
                RmC filter = (RmC) filters.s(index);
                if (filter.D(machine)) {
                    matchedFilter.q(filter.h());
                    return true;
                }
            }
            return false;
        }
        
        /// <summary> Utility method used when determining if events produce output</summary>
        /// <returns> True if the event should be ignored.
        /// </returns>
        private bool IsSuppressed() {
            if (filters.T() > 0) {
                switch (filterMode) {
                    
                    case 2: 
                        return false;
                    
                    case 1: 
                        return matchedFilter.n() > 0;
                    
                    case 0: 
                        return matchedFilter.n() == 0;
                    
                }
            }
            return false;
        }

        /// <summary> Reset object to handle process in the same way as a new instantiation.
        /// </summary>
        public override void NS() {
            base.NS();
            filterMode = 0;
        }
        
        /// <summary> Overridden to be able to handle filters</summary>
        protected internal override void Ak(int eventType, System.String output, System.String name, System.String value, System.String data) {
            if (eventType == 1) {
                Rmj created = new Rmj();
                machines.Add(created);
                
                Rmj active = this.L();
                InitMachine(active, value);
                if (MatchFilters(active)) {
                    active.v(true);
                }
                if (IsSuppressed()) {
                    return ;
                }
            }
            else if (eventType == 2) {
                if (!IsSuppressed()) {
                    this.AP(eventType, output, name, value, data);
                }
                if (L().a()) {
                    matchedFilter.w();
                }
                machines.ky(machines.T() - 1);
                return ;
            }
            else if (IsSuppressed()) {
                return ;
            }
            
            this.AP(eventType, output, name, value, data);
        }
        
        /// <summary> Retrieves the context at the specified index.</summary>
        /// <param name="index">The index number. The first index is zero.
        /// </param>
        /// <returns> The context.
        /// </returns>
        public Rmj a(int index) {
            if (machines.T() == 0) {
                return null;
            }
            return (Rmj) machines.s(index);
        }
        
        /// <summary> Checks a value and compares the data found at the path with the expected value.</summary>
        /// <param name="path">eg. "data/sql.source/d@open/s@for/file"
        /// </param>
        /// <param name="value">The value to check.
        /// </param>
        /// <param name="expected">The expected data.
        /// </param>
        public bool f(System.String path, System.String value, System.String expected) {
            RBx prefix = new RBx();
            RBx tail = new RBx();
            RBx head = new RBx();
            K(path, head, tail);
            if (head.n() > 0) {
                prefix.q("/");
                prefix.f(head.f());
            }
            else {
                prefix.q("");
            }
            return tail.v(value) && this.jj(v(prefix.f(), true), expected);
        }
    }
}
