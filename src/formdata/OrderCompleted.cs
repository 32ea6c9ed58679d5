/*
 * Handles an order-completion upload. It needs at least one form parameter and one file, writes
 * every file through DataInfo.WriterFiles, and then processes each parameter by its name.
 * Parameters with other names, including Method, Stamp and Id, count as "OK". Processing goes on
 * after a failure, and every failure message is collected in result.Detail.
 */
using System;
using System.Collections.Generic;

using HttpMultipartParser;

using FrimsFormDataLib.model;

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

                // When mPath is "", Path.Combine gives bare file names, so the files are written
                // relative to the process's current directory.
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
                        String answer = "OK";
                        // Item names are compared with the public fields below, so changing them
                        // changes which parameters are acted on.
                        if (item.Name == OrderStatus)
                            answer = new OrderUpdatePro().SaveStatusProcess(item.Data);
                        else if (item.Name == OrderSubmit)
                        {
                            OrdSubmitItemProcess submit = new OrdSubmitItemProcess();
                            List<SubmitDataObj> list = new List<SubmitDataObj>();
                            answer = submit.ParserSubmitData(item.Data, list);
                            if (answer == "OK")
                                answer = submit.SaveSubmitDataDB(list);
                        }
                        else if (item.Name == OrderExtra)
                        {
                            // The extra-service upload reports through its own Result; its details
                            // are copied only when its Title is not "OK".
                            Result extra = new OrdExtrSvcDProcess().UploadOrdExtrSvcData(obj.CellNo, item.Data, obj.Id);
                            if (extra.Title != "OK")
                                result.Detail.AddRange(extra.Detail);
                        }
                        if (answer != "OK")
                            result.Detail.Add(answer);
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
