<%@ Page Language="C#" Inherits="sessionpage.RemotingPage" %>
<%
    string name = Request["name"], value = Request["value"];
    switch (Request["op"])
    {
        case "set": Session[name] = value; break;
        case "add": Session.Add(name, value); break;
        case "remove": Session.Remove(name); break;
        case "removeall": Session.RemoveAll(); break;
        case "clear": Session.Clear(); break;
    }
    if (Request["read"] != null)
        Response.Write(Session[Request["read"]]);
%>
