<?xml version="1.0" encoding="UTF-8"?>
<!-- Certificate backup of the last measurement of a worksheet (DatabaseHost.BackupLastMeasureToHtml).
     [dateBoundaryPlaceholder] is replaced by KONFIG/GLOBALIS/KOKIR/ORAPERC_BEKAPCSOL/@ERTEK:
     with "Dátum és idő" (or "true") the date is printed with hour and minute. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="UTF-8"/>
  <xsl:template match="/MUNKALAP">
    <xsl:variable name="vizsgalat" select="VIZSGALATOK/VIZSGALAT[last()]"/>
    <xsl:variable name="meres" select="($vizsgalat/MERESEK/*/*/MERES)[1]"/>
    <html>
      <head><title>Tanúsítvány <xsl:value-of select="@AZONOSITO"/></title></head>
      <body>
        <h1>Tanúsítvány</h1>
        <p><xsl:value-of select="FELULVIZSGALO_HELY/@MEGNEVEZES"/></p>
        <table border="1" cellpadding="4">
          <tr><td>Munkalap</td><td><xsl:value-of select="@AZONOSITO"/></td></tr>
          <tr><td>Rendszám</td><td><xsl:value-of select="$vizsgalat/JARMU/@RENDSZAM"/></td></tr>
          <tr><td>Alvázszám</td><td><xsl:value-of select="$vizsgalat/JARMU/@ALVAZSZAM"/></td></tr>
          <tr><td>Vizsgálat</td><td><xsl:value-of select="name($meres/..)"/> (<xsl:value-of select="name($meres/../..)"/>)</td></tr>
          <tr><td>Mérés típusa</td><td><xsl:value-of select="$meres/@MERES_TIPUS"/></td></tr>
          <tr><td>Időpont</td><td>
            <xsl:choose>
              <xsl:when test="'[dateBoundaryPlaceholder]' = 'Dátum és idő' or '[dateBoundaryPlaceholder]' = 'true'"><xsl:value-of select="translate(substring($meres/@KELT, 1, 16), 'T', ' ')"/></xsl:when>
              <xsl:otherwise><xsl:value-of select="substring($meres/@KELT, 1, 10)"/></xsl:otherwise>
            </xsl:choose>
          </td></tr>
          <tr><td>Minősítés</td><td><xsl:value-of select="$meres/@MINOSITES"/></td></tr>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
