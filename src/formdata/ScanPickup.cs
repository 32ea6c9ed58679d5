/*
 * Checks a scan-pickup upload for at least one form parameter and one uploaded file, adding
 * ERR_NO_ITEM_DATA or ERR_NO_UPLOAD_FILE when one is missing; it writes nothing and does not set
 * result.Title.
 */
using System.Collections.Generic;

using HttpMultipartParser;

namespace FrimsFormDataLib.formdata
{
    public class ScanPickup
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
            }
        }
    }
}
