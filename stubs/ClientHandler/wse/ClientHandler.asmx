<%-- Stand-in: replaces the ClientHandler.asmx web service (code: ../src/ClientHandler.cs, built into ../bin/ClientHandler.dll). --%>
<%@ WebService Language="C#" Class="ClientHandler" %>
