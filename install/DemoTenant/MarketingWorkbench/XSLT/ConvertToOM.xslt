<?xml version="1.0" encoding="utf-8"?>
<!-- A saved visual editor Diagram as the process XML the workbench stores: each SObject a step
     (ACTIVITY with its GRAPHICSINFO, year/month/day dates and duration), each SConnection a TRANSITION. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes"/>
  <xsl:template match="/">
    <xsl:apply-templates select="descendant::Diagram[1]"/>
  </xsl:template>
  <xsl:template match="Diagram">
    <WORKFLOWPROCESS>
      <WORKFLOWPROCESSID><xsl:value-of select="@id"/></WORKFLOWPROCESSID>
      <GRAPHICSINFO><LIBRARY><xsl:value-of select="@library"/></LIBRARY></GRAPHICSINFO>
      <PROCESS_ACTIVITY>
        <xsl:for-each select="SObjects/SObject">
          <ACTIVITY>
            <ACTIVITYID><xsl:value-of select="@id"/></ACTIVITYID>
            <ACTIVITYNAME><xsl:value-of select="@name"/></ACTIVITYNAME>
            <STARTACTIVITY><xsl:choose><xsl:when test="@defid='StartActivity'">True</xsl:when><xsl:otherwise>False</xsl:otherwise></xsl:choose></STARTACTIVITY>
            <ENDACTIVITY><xsl:choose><xsl:when test="@defid='EndActivity'">True</xsl:when><xsl:otherwise>False</xsl:otherwise></xsl:choose></ENDACTIVITY>
            <GRAPHICSINFO><XCOORDINATE><xsl:value-of select="@x"/></XCOORDINATE><YCOORDINATE><xsl:value-of select="@y"/></YCOORDINATE></GRAPHICSINFO>
            <xsl:if test="@startdate and @duedate">
              <STARTDATE><xsl:value-of select="@startdate"/></STARTDATE>
              <DUEDATE><xsl:value-of select="@duedate"/></DUEDATE>
            </xsl:if>
            <xsl:if test="@duration">
              <ACTIVITY_SIMULATIONINFORMATION><SIMULATIONINFORMATION><DURATION><xsl:value-of select="@duration"/></DURATION></SIMULATIONINFORMATION></ACTIVITY_SIMULATIONINFORMATION>
            </xsl:if>
          </ACTIVITY>
        </xsl:for-each>
      </PROCESS_ACTIVITY>
      <PROCESS_TRANSITION>
        <xsl:for-each select="SConnections/SConnection">
          <TRANSITION>
            <TRANSITIONID><xsl:value-of select="@id"/></TRANSITIONID>
            <GRAPHICSINFO><FROM><xsl:value-of select="@From"/></FROM><TO><xsl:value-of select="@To"/></TO></GRAPHICSINFO>
            <FROMACTIVITY><ACTIVITYID><xsl:value-of select="@From"/></ACTIVITYID></FROMACTIVITY>
            <TOACTIVITY><ACTIVITYID><xsl:value-of select="@To"/></ACTIVITYID></TOACTIVITY>
          </TRANSITION>
        </xsl:for-each>
      </PROCESS_TRANSITION>
    </WORKFLOWPROCESS>
  </xsl:template>
</xsl:stylesheet>
