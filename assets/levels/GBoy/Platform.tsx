<tileset name="Platform" tilewidth="64" tileheight="32" tilecount="1" columns="1">
<image source="Platform.png" width="64" height="32"/>
<tile id="0"><properties><property name="MoveX" value="64"/><property name="MoveY" value="0"/><property name="MoveSpeed" value="0.5"/><property name="Collision" value="false"/></properties></tile>
</tileset>
