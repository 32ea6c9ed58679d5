<%@ WebService Language="C#" CodeBehind="FrimsDataDB.asmx.cs" Class="FrimsFormDataLib.FrimsDataDB" %>
