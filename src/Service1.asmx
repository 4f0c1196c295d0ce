<%@ WebService Language="C#" CodeBehind="Service1.asmx.cs" Class="VisaNetService.Service1" %>
