namespace talvoria {
    /// <summary>
    /// Skips past a gzip header as laid out in RFC 1952. Each state handles one step, in the order
    /// the format sets: fixed part, optional extra field, file name, comment, and header CRC.
    /// </summary>
    internal sealed class Rle : RlO {
        internal const int StateMagic = 100;
        internal const int StateFlags = 110;
        internal const int StateFixedFields = 120;
        internal const int StateExtraLength = 130;
        internal const int StateExtraData = 131;
        internal const int StateFileName = 140;
        internal const int StateComment = 150;
        internal const int StateHeaderCrc = 160;

        internal int flags; // gzip header flag byte
        internal int state = StateMagic; // internal state of the header parser
        internal RBx streamBuffer = new RBx();  // stream buffer

        public Rle() : base() {
            // The first step is the two magic bytes plus the compression method byte. Their values
            // are not checked.
            a(3);
            state = StateMagic;
        }

        public override void QS(byte[] data, int offset, int count) {
            switch (state) {
                case StateMagic: // magic bytes and compression method read
                    {
                        // Flag bits used below: 0x4 extra field, 0x8 file name, 0x10 comment, 0x2
                        // header CRC.
                        state = StateFlags;
                        a(1); // read the flag byte
                        break;
                    }

                case StateFlags: // read the flag byte
                    {
                        flags = data[offset];
                        state = StateFixedFields;
                        // Four bytes of modification time, one of extra flags, and one for the OS.
                        a(6); // skip modification time, extra flags and OS
                        break;
                    }
                case StateFixedFields: // fixed fields read
                    {
                        if ((flags & 0x4) != 0) // extra field is present
                        {
                            state = StateExtraLength;
                            a(2); // read the length of the extra field
                        } else if ((flags & 0x8) != 0) // file name is present
                        {
                            state = StateFileName;
                            a(1);
                        } else if ((flags & 0x10) != 0) // comment is present
                        {
                            state = StateComment;
                            a(1);
                        } else if ((flags & 0x2) != 0) // header CRC is present
                        {
                            state = StateHeaderCrc;
                            a(2);
                        } else {
                            a(0);
                            return;
                        }
                        break;
                    }
                case StateExtraLength: // read the length of the extra field
                    {
                        int low = data[offset + 0] & 0xff;
                        int high = data[offset + 1] & 0xff;
                        // The length is stored little-endian. For example, bytes 0x10 0x01 give 16
                        // + 256 = 272 bytes to skip.
                        int length = low + (high << 8);

                        if (length > 0) // need to skip the extra field
                        {
                            state = StateExtraData;
                            a(length);
                        } else if ((flags & 0x8) != 0) // file name is present
                        {
                            state = StateFileName;
                            a(1);
                        } else if ((flags & 0x10) != 0) // comment is present
                        {
                            state = StateComment;
                            a(1);
                        } else if ((flags & 0x2) != 0) // header CRC is present
                        {
                            state = StateHeaderCrc;
                            a(2);
                        } else {
                            a(0);
                            return;
                        }
                        break;
                    }
                case StateExtraData: // extra field skipped
                    {
                        a(0);

                        if ((flags & 0x8) != 0) // file name is present
                        {
                            state = StateFileName;
                            a(1);
                        } else if ((flags & 0x10) != 0) // comment is present
                        {
                            state = StateComment;
                            a(1);
                        } else if ((flags & 0x2) != 0) // header CRC is present
                        {
                            state = StateHeaderCrc;
                            a(2);
                        } else {
                            a(0);
                            return;
                        }
                        break;
                    }
                case StateFileName: // read the file name up to its terminating zero
                    {
                        int value = data[offset] & 0xff;
                        // Names are read one byte at a time. bytesNeeded stays 1, so the next byte
                        // comes in until the terminating zero.
                        if (value != 0) {
                            // keep reading the file name
                            break;
                        } else {
                            if ((flags & 0x10) != 0) // comment is present
                            {
                                state = StateComment;
                                a(1);
                            } else if ((flags & 0x2) != 0) // header CRC is present
                            {
                                state = StateHeaderCrc;
                                a(2);
                            } else {
                                a(0);
                                return;
                            }
                            break;
                        }
                    }
                case StateComment: // read the comment up to its terminating zero
                    {
                        int value = data[offset] & 0xff;
                        if (value != 0) {
                            // keep reading the comment
                            break;
                        } else {
                            if ((flags & 0x2) != 0) // header CRC is present
                            {
                                state = StateHeaderCrc;
                                a(2);
                            } else {
                                a(0);
                                return;
                            }
                            break;
                        }
                    }
                case StateHeaderCrc: // header CRC read
                    {
                        a(0);
                        break;
                    }
            }
        }
    }
}
