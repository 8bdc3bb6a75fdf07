<?xml version="1.0" encoding="utf-8"?>
<!-- List XML (List/Data/Group/Row) with the rows of each group sorted by their first column's text. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:template match="@*|node()">
    <xsl:copy><xsl:apply-templates select="@*|node()" /></xsl:copy>
  </xsl:template>
  <xsl:template match="Group">
    <xsl:copy>
      <xsl:apply-templates select="@*" />
      <xsl:apply-templates select="Row">
        <xsl:sort select="Column[1]" data-type="text" order="ascending" />
      </xsl:apply-templates>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
