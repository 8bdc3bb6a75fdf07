<%@ Page Language="C#" %>
<html><body><p>Welbeza web application: <%= DateTime.Now.Year %></p></body></html>
