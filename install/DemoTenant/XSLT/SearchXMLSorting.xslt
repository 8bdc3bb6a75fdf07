<?xml version="1.0" encoding="utf-8"?>
<!-- Sorts the records (children of the root element) of a search XML by the child element named by the
     XMLSortInfo extension object (urn:XMLSort): SortColumn, SortDataType (NUMBER or text), SortOrder (ASC/DESC).
     The declaration is followed by a line break: GetSortedXML cuts the output at the first one. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:sort="urn:XMLSort" exclude-result-prefixes="sort">
  <xsl:output method="xml" encoding="utf-8" indent="no"/>
  <xsl:variable name="Column" select="sort:GetSortColumn()"/>
  <xsl:variable name="DataType">
    <xsl:choose>
      <xsl:when test="translate(sort:GetSortDataType(), 'number', 'NUMBER') = 'NUMBER'">number</xsl:when>
      <xsl:otherwise>text</xsl:otherwise>
    </xsl:choose>
  </xsl:variable>
  <xsl:variable name="Order">
    <xsl:choose>
      <xsl:when test="starts-with(translate(sort:GetSortOrder(), 'desc', 'DESC'), 'DESC')">descending</xsl:when>
      <xsl:otherwise>ascending</xsl:otherwise>
    </xsl:choose>
  </xsl:variable>
  <xsl:template match="/*">
    <xsl:text>&#13;&#10;</xsl:text>
    <xsl:copy>
      <xsl:copy-of select="@*"/>
      <xsl:for-each select="*">
        <xsl:sort select="*[name() = $Column]" data-type="{$DataType}" order="{$Order}"/>
        <xsl:copy-of select="."/>
      </xsl:for-each>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
