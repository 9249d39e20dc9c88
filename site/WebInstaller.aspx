<%@ Page Language="C#" AutoEventWireup="false" Inherits="FENDANIA.Portal.Installer.WebInstaller" %>
