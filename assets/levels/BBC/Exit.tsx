<tileset name="Exit" tilewidth="32" tileheight="64" tilecount="2" columns="2">
<image source="Exit.png" width="64" height="64"/>
<tile id="0"><properties><property name="Collision" value="false"/></properties></tile>
</tileset>
