<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Oops</title></head>
<body>
    <h2>Oops, something went wrong.</h2>
    <p>The page could not be shown. <a href="HomePage.aspx">Back to the dashboard</a></p>
</body>
</html>
