/*
 * Upload command holding the file name, size, checksums, part count and part list, merge and
 * rename flags, and the data stream. Strings start empty, bools start false, _partNum starts at 0
 * and _stream starts null.
 */
namespace NetDefine
{
    public class WeiPanUpload : CmdBase
    {
        public string _fileName = "";
        public bool _renameOrOverite;
        public string _size = "";
        public string _uploadKey = "";
        public string _md5 = "";
        public int _partNum;
        public string _parts = "";
        public bool _ifMerge;
        public string _fileMd5 = "";
        public string _receiver_uid = "";
        public System.IO.Stream _stream;
    }
}
