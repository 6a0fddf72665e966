<tileset name="World" tilewidth="32" tileheight="32" tilecount="3" columns="3">
<image source="Tiles.png" width="96" height="32"/>
<tile id="1"><properties><property name="SlideSpeed" value="3"/></properties></tile>
</tileset>
