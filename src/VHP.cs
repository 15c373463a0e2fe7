/*
 * Names the parameters of the net save and load requests, an error string, and the result code 0.
 */
namespace VelroRa
{
	// ネットセーブ／ロードのAPIパラメータ
	public static class VHP
	{
		public const string PARAM_UID = "uid";
		public const string PARAM_SID = "sid";
		public const string PARAM_DID = "did";
		public const string PARAM_FLAG = "flag";
		public const string PARAM_NAME = "name";
		public const string PARAM_CC = "cc";
		public const string PARAM_DAT = "dat";
		public const string PARAM_PAGE = "page";
		public const string ERROR = "Error";
		public const int HTTPRESULT_OK = 0;
	}
}
