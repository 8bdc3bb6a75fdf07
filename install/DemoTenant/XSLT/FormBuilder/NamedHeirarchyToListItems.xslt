<?xml version="1.0" encoding="utf-8"?>
<!-- Named-hierarchy XML (ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE) as list items:
     <Item Text="NAME" Value="NAMEDHIERARCHYID" DisplayTextID="..."/> (MODE LIST). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:param name="MODE" select="'LIST'" />
  <xsl:template match="/">
      <xsl:for-each select="ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE">
        <xsl:sort select="NAME" />
        <Item Text="{NAME}" Value="{NAMEDHIERARCHYID}" DisplayTextID="{DISPLAYTEXTID}" />
      </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
