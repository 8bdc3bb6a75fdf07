<?xml version="1.0" encoding="utf-8"?>
<!-- Named-hierarchy XML (ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE) with its values sorted by NAME. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:template match="@*|node()">
    <xsl:copy><xsl:apply-templates select="@*|node()" /></xsl:copy>
  </xsl:template>
  <xsl:template match="NAMEDHIERARCHYVALUECOLLECTION">
    <xsl:copy>
      <xsl:apply-templates select="NAMEDHIERARCHYVALUE">
        <xsl:sort select="NAME" data-type="text" order="ascending" />
      </xsl:apply-templates>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
