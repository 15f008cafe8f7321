<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Session expired</title></head>
<body><p>Your session has expired. Please sign in again.</p></body>
</html>
