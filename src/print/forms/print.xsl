<?xml version="1.0" encoding="utf-8"?>
<!-- Lays out any form's XML as a page: each element a headed block, each attribute a labelled line;
     a barcode of the file's ИдФайл where the root has one (made by BarcodeCreator). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" encoding="windows-1251" indent="yes"/>

  <xsl:template match="/">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=windows-1251"/>
        <meta http-equiv="X-UA-Compatible" content="IE=edge"/>
        <title><xsl:value-of select="name(*)"/></title>
        <style>
          body { font-family: Arial, sans-serif; font-size: 10pt; }
          .block { border-left: 1px solid #999; margin: 4px 0 4px 12px; padding-left: 6px; }
          .name { color: #555; }
        </style>
      </head>
      <body>
        <xsl:if test="*/@ИдФайл">
          <img class="barcode" src="{*/@ИдФайл}.svg" title="{*/@ИдФайл}"/>
        </xsl:if>
        <xsl:apply-templates select="*"/>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="*">
    <div class="block">
      <h4><xsl:value-of select="name()"/></h4>
      <xsl:for-each select="@*">
        <div><span class="name"><xsl:value-of select="name()"/>: </span><xsl:value-of select="."/></div>
      </xsl:for-each>
      <xsl:if test="normalize-space(text())">
        <div><xsl:value-of select="normalize-space(text())"/></div>
      </xsl:if>
      <xsl:apply-templates select="*"/>
    </div>
  </xsl:template>
</xsl:stylesheet>
