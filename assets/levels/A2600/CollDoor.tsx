<tileset name="CollDoor" tilewidth="32" tileheight="32" tilecount="4" columns="4">
<image source="CollDoor.png" width="128" height="32"/>
<tile id="0"><properties><property name="Frames" value="4"/><property name="AnimSpeed" value="0.6"/><property name="Collision" value="false"/></properties></tile>
</tileset>
