<%@ WebService Language="C#" Class="SyraFen.Document_submit2" %>
