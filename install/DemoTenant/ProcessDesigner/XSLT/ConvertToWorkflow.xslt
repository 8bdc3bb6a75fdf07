<?xml version="1.0" encoding="utf-8"?>
<!-- A process (WORKFLOWPROCESS with PROCESS_ACTIVITY/ACTIVITY and PROCESS_TRANSITION/TRANSITION) as a
     visual editor Diagram: each step a SObject (start, end, sub-flow or plain step), each transition a
     SConnection. Dates are written year/month/day. Parameters: id (the diagram's process ID), library. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes"/>
  <xsl:param name="id"/>
  <xsl:param name="library"/>
  <xsl:template match="/">
    <xsl:apply-templates select="descendant::WORKFLOWPROCESS[WORKFLOWPROCESSID=$id][1]"/>
  </xsl:template>
  <xsl:template match="WORKFLOWPROCESS">
    <Diagram id="{$id}" library="{$library}" name="{PROCESSNAME}">
      <SObjects>
        <xsl:for-each select="PROCESS_ACTIVITY/ACTIVITY">
          <SObject id="{ACTIVITYID}" name="{ACTIVITYNAME}">
            <xsl:attribute name="defid">
              <xsl:choose>
                <xsl:when test="translate(STARTACTIVITY,'true','TRUE')='TRUE'">StartActivity</xsl:when>
                <xsl:when test="translate(ENDACTIVITY,'true','TRUE')='TRUE'">EndActivity</xsl:when>
                <xsl:when test="SUBFLOWACTIVITY">SubflowActivity</xsl:when>
                <xsl:otherwise>Activity</xsl:otherwise>
              </xsl:choose>
            </xsl:attribute>
            <xsl:if test="GRAPHICSINFO/XCOORDINATE"><xsl:attribute name="x"><xsl:value-of select="GRAPHICSINFO/XCOORDINATE"/></xsl:attribute></xsl:if>
            <xsl:if test="GRAPHICSINFO/YCOORDINATE"><xsl:attribute name="y"><xsl:value-of select="GRAPHICSINFO/YCOORDINATE"/></xsl:attribute></xsl:if>
            <xsl:if test="STARTDATE/YEAR"><xsl:attribute name="startdate"><xsl:value-of select="concat(STARTDATE/YEAR,'/',STARTDATE/MONTH,'/',STARTDATE/DAY)"/></xsl:attribute></xsl:if>
            <xsl:if test="DUEDATE/YEAR"><xsl:attribute name="duedate"><xsl:value-of select="concat(DUEDATE/YEAR,'/',DUEDATE/MONTH,'/',DUEDATE/DAY)"/></xsl:attribute></xsl:if>
            <xsl:if test="DURATION | ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION"><xsl:attribute name="duration"><xsl:value-of select="(DURATION | ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION)[1]"/></xsl:attribute></xsl:if>
            <xsl:if test="STATUS"><xsl:attribute name="status"><xsl:value-of select="STATUS"/></xsl:attribute></xsl:if>
          </SObject>
        </xsl:for-each>
      </SObjects>
      <SConnections>
        <xsl:for-each select="PROCESS_TRANSITION/TRANSITION">
          <SConnection id="{TRANSITIONID}" From="{FROMACTIVITY/ACTIVITY/ACTIVITYID}" To="{TOACTIVITY/ACTIVITY/ACTIVITYID}"/>
        </xsl:for-each>
      </SConnections>
    </Diagram>
  </xsl:template>
</xsl:stylesheet>
