<%@ Page Language="C#" EnableViewState="false" %>
<!DOCTYPE html>
<html><head><title>QIPortal</title></head><body>QIPortal is being updated. Please try again in a few minutes.</body></html>
