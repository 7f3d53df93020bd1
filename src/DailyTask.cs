/*
 * Requests the daily-task gift values from the cloud API and passes the response to a handler
 * given by the caller. The handler gets null when the API client finds an error message. Gift
 * holds one entry: an id, a day and a reward dictionary.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Norveren;
using Cloud = Norveren.Cloud;

public class DailyTask
{
    private const string DAILY_TASK_VALUES_DICTIONARY = "/dictionary/daily_tasks/values/";
    public DailyTask()
    {

    }

    /// <summary>
    /// The request carries an empty data dictionary. OnGetGift is handed to Cloud.App.Api together
    /// with _OnReceiveGift, which receives it back along with the response.
    /// </summary>
    public void GetGiftValues(Cloud.ApiClient.HandlerPostReceive OnGetGift)
    {
        Dictionary<string, object> data         = new Dictionary<string, object>();
        string                     savecloudUrl = "https://api.cloud.example" + DAILY_TASK_VALUES_DICTIONARY; 
        Cloud.App.Api(savecloudUrl, data, _OnReceiveGift, OnGetGift);
        return;
    }

    /// <summary>
    /// Any error message other than string.Empty is logged as an exception, and the caller gets
    /// null instead of the result.
    /// </summary>
    private void _OnReceiveGift(Dictionary<string, object> result, Cloud.ApiClient.HandlerPostReceive OnPostReceive)
    {
        string errorMessage = string.Empty;
        errorMessage = Cloud.App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result); 
        if (errorMessage != string.Empty)
        {
            Debug.LogException(new Exception(errorMessage));
            OnPostReceive(null);
            return;
        }
        OnPostReceive(result);
    }

    public class Gift
    {
        public string id   = string.Empty;
        public string day  = string.Empty;
        public Dictionary<string,object> reward = new Dictionary<string, object>();
    }
}
