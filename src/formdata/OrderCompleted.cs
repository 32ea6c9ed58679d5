using System;
using System.Collections.Generic;

using HttpMultipartParser;

namespace FrimsFormDataLib.formdata
{
    public class OrderCompleted
    {
        public void SaveData(FormDataObj obj, Result result)
        {
            List<Item> items = DataInfo.GetItems(result, obj.parser.Parameters);

            if (result.Detail.Count == 0)
            {
                if (items.Count == 0)
                {
                    result.Detail.Add(DataInfo.ERR_NO_ITEM_DATA);
                    return;
                }

                int cnt = (obj.parser.Files).Count;
                if (cnt == 0)
                {
                    result.Detail.Add(DataInfo.ERR_NO_UPLOAD_FILE);
                    return;
                }

                List<string> fPaths = DataInfo.WriterFiles(result, mPath, obj.parser.Files);
                if (result.Detail.Count == 0)
                {
                    if (fPaths.Count == 0)
                    {
                        result.Detail.Add(DataInfo.ERR_NO_UPLOAD_FILE);
                        return;
                    }

                    int iCnt = items.Count;
                    for (int i = 0; i < iCnt; i++)
                    {
                        Item item = items[i];


                    }
                }
            }
        }
        public String mPath = "";
        public String OrderStatus = "OrderStatus";
        public String OrderSubmit = "OrderSubmit";
        public String OrderExtra = "OrderExtra";
    }
}
