/*
 * Holds a title plus detail lines; a new instance reads as Title "Error" with an empty list until
 * a caller overwrites it.
 */
using System.Collections.Generic;

namespace FrimsFormDataLib
{
    public class Result
    {
        public string Title { get; set; }
        public List<string> Detail { get; set; }
        public Result()
        {
            Title = "Error";
            Detail= new List<string>();
        }

        ~Result()
        {
            Title = null;
            Detail = null;
        }
    }
}
