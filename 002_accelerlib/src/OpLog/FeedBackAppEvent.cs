/*
 * Reports a feedback submission as a feedback_app event. It serializes the question type code and
 * the current game name into compact JSON in vo_params and stores a local timestamp.
 */
using accelerlib.OpLog.Model;
using Newtonsoft.Json;

namespace accelerlib.OpLog
{
    public class FeedBackAppEvent : VoEvent
    {
        /// <summary>
        /// 反馈类型
        /// 1.连接问题；2.启动问题；3.卡顿/闪断/广播异常；4.汉化/美化；5。版本推荐问题；6.下载问题；0.其他问题
        /// </summary>
        /// <param name="app_question_type"></param>
        public FeedBackAppEvent(string app_question_type, string current_game_name) :base()
        {
            opevent = "feedback_app";
            // app_question_type is passed through as given and is not checked against the
            // documented codes.
            vo_params = SerializationHelper.GetSerialization(new
            {
                app_question_type,
                current_game_name
            }, Formatting.None);

            local_time_ms = TimeHelper.GetLocalTimestamp().ToString();
        }
              

    }
}
