<%@ WebHandler Language="C#" Class="Ixlelin.UserPanel.UID22002AUI" %>
