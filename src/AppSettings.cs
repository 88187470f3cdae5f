/*
 * Holds user-editable settings as auto-properties with defaults: login credentials, phone
 * formatting and filtering, and min/max interval pairs for list, next-page and detail requests.
 */
namespace Obsalin
{
    public class AppSettings
    {
        //格式号码
        public string PhoneFormat { get; set; } = global::Module1.SERT("", 1230275624);

        //初次筛选号码
        public string FilterPhoneInitial { get; set; } = global::Module1.SERT("ꔲ", 1640408325);

        //用户名
        public string Username { get; set; }

        //密码
        public string Password { get; set; }

        //是否只保存有手机号
        public bool IsSaveOnlyHasPhone { get; set; } = false;

        //列表请求间隔
        public int IntervalListMin { get; set; } = 1;
        /// <summary>
        /// Upper bound paired with IntervalListMin, giving a default range of 1 to 5.
        /// </summary>
        public int IntervalListMax { get; set; } = 5;

        /// <summary>
        /// The next-page interval uses the same 1-to-5 default range.
        /// </summary>
        public int IntervalNextPageMin { get; set; } = 1;
        public int IntervalNextPageMax { get; set; } = 5;

        public int IntervalDetailMin { get; set; } = 1;
        public int IntervalDetailMax { get; set; } = 5;

        /// <summary>
        /// Like PhoneFormat and FilterPhoneInitial, the default comes from Module1.SERT called with
        /// a string and a numeric argument.
        /// </summary>
        public string FilterUrls { get; set; } = global::Module1.SERT("", 1059265613);
    }
}
