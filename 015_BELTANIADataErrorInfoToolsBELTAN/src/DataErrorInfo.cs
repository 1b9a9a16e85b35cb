/*
 * Holds an error code and message; the two helpers change the message only while the code is 0
 * (SUCCESS).
 */
namespace BELTANIA.DataErrorInfoTools.BELTANIA.DataErrorInfoTools {

    public class DataErrorInfo {

        public const int SUCCESS = 0;
        public const int FAILURE = 1;

        public DataErrorInfo() 
        {}

        public DataErrorInfo(int __ErrCode, string __ErrMsg) {
            this.ErrCode = __ErrCode;
            this.ErrMsg = __ErrMsg;
        }
        public int ErrCode { get; set; }
        public string ErrMsg { get; set; }

        public void PrefixErrMsg(string prefixErrMsg) {
            if (this.ErrCode == 0) {
                // No separator is added, and a null ErrMsg leaves just the prefix.
                this.ErrMsg = prefixErrMsg+ this.ErrMsg;
             }
        }

        public void SuffixErrMsg(string suffixErrMsg) {
            if (this.ErrCode == 0) {
                // "Load" with suffix "disk" gives "Load: disk".
                this.ErrMsg = this.ErrMsg + ": "+ suffixErrMsg;
             }
        }


}
}
