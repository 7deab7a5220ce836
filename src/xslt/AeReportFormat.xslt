<?xml version="1.0" encoding="utf-8"?>
<!-- Renders the report XML that Export.CreateFileReportXml writes, for any of the seven reports:
     title, summary, server name or total violations, the column headers and the rows. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />
  <xsl:template match="/reportXml">
    <html>
      <head>
        <title><xsl:value-of select="reportTitle" /></title>
        <style type="text/css">
          body { font-family: Arial, sans-serif; font-size: 13px; }
          table.rows { border-collapse: collapse; }
          table.rows th, table.rows td { border: 1px solid #b8c4d2; padding: 3px 6px; text-align: left; }
        </style>
      </head>
      <body>
        <h1><xsl:value-of select="reportTitle" /></h1>
        <h2><xsl:value-of select="reportSubTitle" /></h2>
        <h3><xsl:value-of select="reportSummary/SummaryTitle" /></h3>
        <table>
          <xsl:for-each select="reportSummary/SummaryInfo/SummaryDesc">
            <tr><td><xsl:value-of select="tagLabel" /></td><td><xsl:value-of select="Value" /></td></tr>
          </xsl:for-each>
        </table>
        <xsl:for-each select="*[contains(local-name(), 'ReportInfo')]">
          <xsl:variable name="header" select="*[1]" />
          <p>
            <xsl:choose>
              <xsl:when test=".//TotalViolations">
                <b>Total violations: </b><xsl:value-of select=".//TotalViolations" />
              </xsl:when>
              <xsl:when test="$header/SERVERNAMECOL">
                <b><xsl:value-of select="$header/SERVERNAMECOL" /></b><xsl:text> </xsl:text><xsl:value-of select=".//SERVERNAME" />
              </xsl:when>
            </xsl:choose>
          </p>
          <p><xsl:value-of select="$header/EmptyReportMsg" /></p>
          <table class="rows">
            <tr>
              <xsl:for-each select="$header/*[starts-with(local-name(), 'colHeader') and . != 'Total violations:']">
                <th><xsl:value-of select="." /></th>
              </xsl:for-each>
            </tr>
            <xsl:for-each select=".//Report/*">
              <tr>
                <xsl:for-each select="*">
                  <td><xsl:value-of select="." /></td>
                </xsl:for-each>
              </tr>
            </xsl:for-each>
          </table>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
