namespace FrimsFormDataLib.model
{
    /// <summary>
    /// One ShortMessageMng row, serialized to JSON by SmsMngPro.
    /// </summary>
    public class SmsMngObj
    {
        public string Phone;
        public string Email;
        public string Body;
    }
}
