/*
 * Tracks nesting for a token writer: T adds a frame for kind 0 or 1, c drops one, and o and h(int)
 * read and set the state of the current frame, or rootState when no frame is open. iVe reads these
 * states as 0 start, 1 awaiting property, 2 awaiting value, 3 inside an array and 4 finished.
 */
namespace talvoria {
    internal sealed class iVD {
        private iVU current;
        private int rootState;

        public void T(int kind) {
            if (kind == 0 || kind == 1) {
                frames.Add(new iVU(kind));
                current = (iVU)frames.s(frames.T() - 1);
            }
        }

        public void c() {
            if (frames.T() > 0) {
                frames.ky(frames.T() - 1);
                current = frames.T() > 0 ? (iVU)frames.s(frames.T() - 1) : null;
                if (current == null) {
                    // Closing the last open frame marks the whole document finished.
                    rootState = 4;
                }
            }
        }

        public void X() {
            current.J++;
        }

        public int h() => current.J;

        public int I() => frames.T();

        public bool f() => current != null;

        public bool n() => current == null && frames.T() == 0 && rootState == 0;

        public void K() {
            frames.Clear();
            current = null;
            rootState = 0;
        }

        public int o() => current?.h ?? rootState;

        public void h(int state) {
            if (current != null) {
                current.h = state;
                return;
            }
            rootState = state;
        }

        private RCi frames = new RCi();
    }
}
