<%@ WebHandler Language="C#" Class="AppOpenIFS.YlfnHandler" %>
