// Stand-in for the Qiniu SDK's HTTP result type (Qiniu.Http).
namespace Qiniu.Http
{
    public class HttpResult
    {
        public int Code { get; set; }

        public string Text { get; set; }
    }
}
