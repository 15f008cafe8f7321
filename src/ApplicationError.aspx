<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Application error</title></head>
<body><p>The back office could not be opened. Please contact support.</p></body>
</html>
