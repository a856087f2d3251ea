/*
 * Record session that extends both IDataWriter and IBaseWriter2, so implementers owe both sets of
 * members; it adds record opening, flag and pair reads, and wide full and detail reads.
 */
namespace Ixvazo
{
    internal interface IRecordSession : IDataWriter, IBaseWriter2
    {
        void OpenRecord(string first, string second, string third, string fourth);
        void ReadRecordFlags(int first, int second, bool[] flags);
        void ReadRecordPair(string first, string second);
        void ReadRecordFull(string first, string second, string third, long size, string fourth, string fifth, string sixth, string seventh, string eighth, bool firstFlag, bool secondFlag);
        void ReadRecordDetail(int code, string first, string second, long size, string third, string fourth, string fifth);
        void ReadRecordName(string first, string second);
    }
}
