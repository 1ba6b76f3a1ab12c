<%@ WebHandler Language="C#" Class="Ixlelin.Framework.Business.PrintableDocumentAction" %>
