/*
 * Declares a class whose only member is an empty constructor.
 */
using Newtonsoft.Json;

namespace PrintKOT
{
    class WebCommunication
    {
        public WebCommunication()
        {
        }
    }
}
