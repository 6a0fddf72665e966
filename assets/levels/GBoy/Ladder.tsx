<tileset name="Ladder" tilewidth="32" tileheight="32" tilecount="1" columns="1">
<image source="Ladder.png" width="32" height="32"/>
<tile id="0"><properties><property name="Collision" value="false"/></properties></tile>
</tileset>
