<%@ Page Language="C#" AutoEventWireup="false" EnableViewState="false" Inherits="FENDANIA.Publish.Data.PublishPosts" %>
